/*
 * Two small device queries: the device's vendor and model, and whether it is a thin client.
 */
namespace WorkSpacesClient.Common.UseCases.CommonInteractors
{
    public interface IDeviceInformationInteractor
    {
        string GetVendorName();
        string GetModelNumber();
    }

    public interface IThinClient
    {
        bool IsThinClient();
    }
}
