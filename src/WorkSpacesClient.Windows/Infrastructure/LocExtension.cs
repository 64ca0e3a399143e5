/*
 * Binding preset for localized text, read one-way from the localization manager.
 */
using System.Windows;
using System.Windows.Data;
using WorkSpacesClient.Common.Services.Localization;

namespace WorkSpacesClient.Windows.Infrastructure;

internal class LocExtension : System.Windows.Data.Binding
{
    public LocExtension()
    {
        Mode          = BindingMode.OneWay;
        FallbackValue = "DesignTimeValue";
    }

    public LocExtension(string name)
        : base($"[{name}]")
    {
        Mode          = BindingMode.OneWay;
        Source        = LocalizedStrings.LocalizationManager;
        FallbackValue = name;
    }
}
