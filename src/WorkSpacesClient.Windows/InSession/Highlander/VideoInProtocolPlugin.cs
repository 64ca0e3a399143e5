using WorkSpacesClient.Common.InSession.Plugins;
using WorkSpacesClient.Common.Protocol;

namespace WorkSpacesClient.Windows.InSession.Highlander
{
    /// <summary>
    /// Webcam redirection through the WSP protocol itself: captures the chosen camera at the resolution the host
    /// proposes once the host acquires it.
    /// </summary>
    public class VideoInProtocolPlugin : IPluginDetails
    {
        public string Name => "video_in";

        public int ChannelId => (int)PluginType.VideoIn;

        public PluginType PluginType => PluginType.VideoIn;

        public bool AutoStart => false;

        public Task<bool> AcceptResolution(DesiredResolution resolution)
        {
            throw new NotImplementedException();
        }

        public void StartCamera()
        {
            throw new NotImplementedException();
        }

        public void Start()
        {
            throw new NotImplementedException();
        }

        public void Stop()
        {
            throw new NotImplementedException();
        }

        public void Cleanup()
        {
            throw new NotImplementedException();
        }

        public Task<IEnumerable<PluginDevice>> GetDevices()
        {
            throw new NotImplementedException();
        }

        public bool UseDevice(string deviceName)
        {
            throw new NotImplementedException();
        }
    }
}
