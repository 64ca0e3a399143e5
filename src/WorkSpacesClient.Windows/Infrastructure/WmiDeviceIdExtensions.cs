using DeviceId;
using WorkSpacesClient.Windows.UseCases.CommonInteractors;

namespace WorkSpacesClient.Windows.Infrastructure
{
    /// <summary>
    /// The hardware components of the device id that DeviceId 6 keeps in its Windows WMI package, which the build
    /// does not reference, read through the client's own WMI interactor.
    /// </summary>
    public static class WmiDeviceIdExtensions
    {
        /// <summary>
        /// These component names are the keys under which the builder combines the values. The WMI
        /// class and property pairs select what is read.
        /// </summary>
        public static DeviceIdBuilder AddProcessorId(this DeviceIdBuilder builder) =>
            builder.AddComponent("ProcessorId", new WmiDeviceIdComponent("Win32_Processor", "ProcessorId"));

        public static DeviceIdBuilder AddMotherboardSerialNumber(this DeviceIdBuilder builder) =>
            builder.AddComponent("MotherboardSerialNumber", new WmiDeviceIdComponent("Win32_BaseBoard", "SerialNumber"));

        public static DeviceIdBuilder AddSystemDriveSerialNumber(this DeviceIdBuilder builder) =>
            builder.AddComponent("SystemDriveSerialNumber", new WmiDeviceIdComponent("Win32_DiskDrive", "SerialNumber"));

        /// <summary>
        /// Each GetValue call runs a new WMI query through WmiInteractor. The values are read when
        /// the builder produces its string, not when the component is added.
        /// </summary>
        private sealed class WmiDeviceIdComponent : IDeviceIdComponent
        {
            private readonly string _wmiClass;
            private readonly string _property;

            public WmiDeviceIdComponent(string wmiClass, string property)
            {
                _wmiClass = wmiClass;
                _property = property;
            }

            public string GetValue() => new WmiInteractor().GetPropertyFromWmiClass(_wmiClass, _property);
        }
    }
}
