/*
 * Provides the device vendor and model by reading those properties of the computer-system product
 * WMI class. The query goes through an injected IWmiInteractor, so the WMI access itself can be
 * replaced. The thin-client check always reports that this Windows client is not a thin client.
 */
using System.Management;
using WorkSpacesClient.Common.UseCases.CommonInteractors;

namespace WorkSpacesClient.Windows.UseCases.CommonInteractors
{
    public interface IWmiInteractor
    {
        string GetPropertyFromWmiClass(string wmiClass, string property);
    }

    public class WindowsDeviceInformationInteractor : IDeviceInformationInteractor
    {
        public WindowsDeviceInformationInteractor(IWmiInteractor wmiInteractor)
        {
            _wmiInteractor = wmiInteractor;
        }

        public string GetVendorName()
        {
            return _wmiInteractor.GetPropertyFromWmiClass(WmiConstants.ComputerSystemProduct, WmiConstants.VendorProperty);
        }

        public string GetModelNumber()
        {
            return _wmiInteractor.GetPropertyFromWmiClass(WmiConstants.ComputerSystemProduct, WmiConstants.ModelNumberProperty);
        }

        private readonly IWmiInteractor _wmiInteractor;
    }

    public class WindowsThinClient : IThinClient
    {
        public bool IsThinClient()
        {
            return false;
        }
    }
}
