namespace WorkSpacesClient.Common.UseCases.DesktopDeviceRedirectionUseCase
{
    /// <summary>Tells when USB devices are plugged in or removed.</summary>
    public interface IUsbDevicesWatcher : IDisposable
    {
        event Func<Task> DeviceListChanged;
        void Start();
        void Stop();
    }
}
