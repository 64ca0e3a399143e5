namespace WorkSpacesClient.Common.Protocol
{
    /// <summary>
    /// The devices a streaming protocol can redirect to the workspace (webcam, microphone, USB).
    /// Members only some protocols support have defaults meaning "not supported".
    /// </summary>
    public interface IAVPlugin
    {
        Task<IEnumerable<PluginDevice>> GetVideoDevices();

        bool SetVideoDevice(string deviceId);

        IEnumerable<UsbDevice> GetUsbDevices();

        bool EnableUsbDevice(string deviceId);

        bool DisableUsbDevice(string deviceId);

        bool CanInstallUsbDriver();

        Task<bool> InstallUsbDriver();

        PluginDevice GetAttachedWebcam() => null;

        bool CanRememberDevicesState() => false;

        void UpdateRememberDevicesState(bool rememberDevicesState)
        {
        }

        bool SupportsAudioInModification() => false;

        bool IsAudioInEnabled() => false;

        void EnableAudioIn()
        {
        }

        void DisableAudioIn()
        {
        }
    }
}
