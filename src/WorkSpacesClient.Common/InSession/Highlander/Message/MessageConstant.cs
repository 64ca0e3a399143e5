/*
 * Defines the policy message type and the host's policy names, and maps each plugin policy name to
 * the PluginType number that is also its channel id.
 */
using WorkSpacesClient.Common.InSession.Plugins;

namespace WorkSpacesClient.Common.InSession.Highlander.Message
{
    /// <summary>
    /// Names of the host's plugin policies: POLICY_PREFIX followed by the plugin's name.
    /// </summary>
    public static class MessageConstant
    {
        public const string POLICY_MESSAGE_TYPE = "policy";
        public const string POLICY_PREFIX = "plugin_";
        public const string AUDIO_POLICY_NAME = POLICY_PREFIX + "audio_in";
        public const string SMARTCARD_POLICY_NAME = POLICY_PREFIX + "smart_card";

        /// <summary>
        /// Eight entries; for example, plugin_clipboard gives 1 and plugin_smart_card gives 13. A
        /// name that is missing here, or lacks the prefix, has no plugin id.
        /// </summary>
        public static readonly IDictionary<string, int> PluginsPolicyNameToPluginIdMap = new Dictionary<string, int>
        {
            { POLICY_PREFIX + "clipboard", (int)PluginType.Clipboard },
            { POLICY_PREFIX + "printer", (int)PluginType.Printer },
            { POLICY_PREFIX + "timezone", (int)PluginType.TimeZone },
            { POLICY_PREFIX + "video_in", (int)PluginType.VideoIn },
            { POLICY_PREFIX + "usb", (int)PluginType.Usb },
            { POLICY_PREFIX + "mmr", (int)PluginType.Mmr },
            { AUDIO_POLICY_NAME, (int)PluginType.AudioIn },
            { SMARTCARD_POLICY_NAME, (int)PluginType.SmartCard }
        };
    }
}
