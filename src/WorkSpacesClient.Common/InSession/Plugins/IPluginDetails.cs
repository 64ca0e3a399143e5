/*
 * Describes one plugin (name, channel id, kind, self-start) and starts, stops and cleans it up,
 * and lists or picks its devices.
 */
using WorkSpacesClient.Common.Protocol;

namespace WorkSpacesClient.Common.InSession.Plugins
{
    public interface IPluginDetails
    {
        string Name { get; }

        int ChannelId { get; }

        PluginType PluginType { get; }

        bool AutoStart { get; }

        void Start();

        void Stop();

        void Cleanup();

        Task<IEnumerable<PluginDevice>> GetDevices();

        bool UseDevice(string deviceName);
    }
}
