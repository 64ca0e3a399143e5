/*
 * WMI class and property names for vendor and model; the model number is read from the Name
 * property.
 */
namespace WorkSpacesClient.Windows.UseCases.CommonInteractors;

public static class WmiConstants
{
    public const string ComputerSystemProduct = "Win32_ComputerSystemProduct";
    public const string VendorProperty = "Vendor";
    public const string ModelNumberProperty = "Name";
}
