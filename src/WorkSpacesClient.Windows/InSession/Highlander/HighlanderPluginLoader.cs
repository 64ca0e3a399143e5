/*
 * Builds the list of session plugins from a policy dictionary, and later stops or cleans them up.
 * LoadPluginsWithPolicies first handles the audio_in_protocol key and reads the
 * c_audio_in_protocol and c_video_in_protocol flags. It then walks every prefixed, positive
 * policy: audio and video input go to their protocol plugins when flagged, and every other plugin
 * is built through PluginSummary and kept only if its setup succeeds. AvailablePlugins is the
 * shared state, and the SmartCardPlugin, VideoInPlugin, AudioInPlugin and USBRemoterPlugin
 * properties search it on every access. The smart card can also be loaded and stopped on its own
 * for the control channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WorkSpacesClient.Binding.Windows.Highlander;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.InSession.Plugins;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.InSession.Highlander.Message;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Utils;

namespace WorkSpacesClient.Windows.InSession.Highlander
{
    public class HighlanderPluginLoader : HighlanderPluginLoaderBase
    {
        private readonly IMainThread _mainThread;
        private readonly IEnumerable<PluginSummary> _possiblePlugins = new List<PluginSummary>
        {
            new PluginSummary((int)PluginType.Clipboard, "clipboard", true),
            new PluginSummary((int)PluginType.Printer, "printer", true),
            new PluginSummary((int)PluginType.AudioIn, "audio_in", true),
            new PluginSummary((int)PluginType.TimeZone, "timezone", true),
            new PluginSummary((int)PluginType.SmartCard, "smart_card", false)
        };
        /// <summary>
        /// Public and mutable: CleanUpPlugins iterates it without clearing it, and
        /// StopSmartCardPlugin removes the smart card entry from it.
        /// </summary>
        public List<IPluginDetails> AvailablePlugins = new List<IPluginDetails>();

        private readonly Version _minimumVideoInProtocolOsVersion = new Version(10, 0, 14343, 0);

        public HighlanderPluginLoader(IMainThread mainThread)
        {
            _mainThread = mainThread;
        }

        public override void LoadPluginsWithPolicies(Dictionary<string, int> policies)
        {
            // A nonzero audio_in_protocol value starts the protocol audio plugin at once. It also
            // removes the audio policy entry from the caller's dictionary, so the loops below
            // never see that entry.
            if (policies.ContainsKey("audio_in_protocol") && policies["audio_in_protocol"] != 0)
            {
                Log.Warning("Loading Audio In Plugin via Protocol key2");
                var audioInPlugin = new AudioInProtocolPlugin(_mainThread);
                this.AvailablePlugins.Add(audioInPlugin);
                audioInPlugin.Start();
                
                if (policies.ContainsKey(MessageConstant.AUDIO_POLICY_NAME))
                {
                    policies.Remove(MessageConstant.AUDIO_POLICY_NAME);
                }
            }
            // Determine whether AudioIn and VideoIn are delivered via protocol
            var videoInIsViaProtocol = false;
            var audioInIsViaProtocol = false;
            
            // The flags are read in a separate pass before the main loop, so their position in the
            // dictionary does not matter; any value other than 1 leaves a flag false.
            foreach (var policy in policies)
            {
                if (policy.Key == "c_audio_in_protocol")
                {
                    audioInIsViaProtocol = policy.Value == 1;
                }
                else if (policy.Key == "c_video_in_protocol")
                {
                    videoInIsViaProtocol = policy.Value == 1;
                }
            }

            foreach (var kvp in policies)
            {
                var policyName = kvp.Key;
                // Skips keys without POLICY_PREFIX, values of zero or less, and keys absent from
                // PluginsPolicyNameToPluginIdMap.
                if (!policyName.Contains(MessageConstant.POLICY_PREFIX) || kvp.Value <= 0)
                {
                    continue;
                }
                var pluginName = GetPluginNameFromPolicyName(policyName);
                if (!MessageConstant.PluginsPolicyNameToPluginIdMap.TryGetValue(kvp.Key,out var channelIndex))
                {
                    continue;
                }

                // The smart card plugin is never loaded here on a 32-bit operating system.
                if (channelIndex == (int)PluginType.SmartCard && !Environment.Is64BitOperatingSystem)
                {
                    Log.Warning("Stopped loading the SmartCard plugin due to being on a 32 bit OS");
                    continue;
                }

                // With the flag set, audio input bypasses PluginSummary and uses the protocol
                // plugin, started immediately. Without the flag, AudioIn falls through to the
                // generic path below.
                if (channelIndex == (int)PluginType.AudioIn & audioInIsViaProtocol)
                {
                    Log.Warning("Loading Audio In Plugin via Protocol");
                    var audioInPlugin = new AudioInProtocolPlugin(_mainThread);
                    this.AvailablePlugins.Add(audioInPlugin);
                    audioInPlugin.Start();
                }
                else if (channelIndex == (int)PluginType.VideoIn & videoInIsViaProtocol)
                {
                    var osVersion = Environment.OSVersion.Version;

                    // On an unsupported OS, video input is skipped entirely rather than taking the
                    // generic path.
                    if (!IsVideoInProtocolSupported(osVersion))
                    {
                        Log.Error($"Video In via protocol is not supported on the current OS version: {osVersion}");
                        continue;
                    }
                    
                    Log.Warning("Loading Video In Plugin via Protocol");
                    var videoInPlugin = new VideoInProtocolPlugin();
                    this.AvailablePlugins.Add(videoInPlugin);
                }
                else
                {
                    // The third argument is true only when the plugin name is not in
                    // ShouldPluginAutoStart. If SetupPlugin(false) fails, the plugin is simply
                    // left out of AvailablePlugins.
                    var pluginSummary = new PluginSummary(
                        channelIndex,
                        pluginName,
                        !ShouldPluginAutoStart.Contains(pluginName));
                    var pluginDetails = pluginSummary.ConstructDetails();
                    if (pluginDetails.SetupPlugin(false))
                    {
                        this.AvailablePlugins.Add(pluginDetails);
                    }
                }
            }
        }

        public override void CleanUpPlugins()
        {
            // Cleanup runs on each entry in list order, and the list itself is left intact.
            foreach (var availablePlugin in this.AvailablePlugins)
            {
                availablePlugin.Cleanup();
            }
        }

        protected override void DeregisterPlugin(int channelId)
        {
            HighlanderWrapper.plugin_deregister(channelId);
        }

        public override void LoadSmartCardPlugin()
        {
            Log.Debug("Loading SmartCard plugin");
            var pluginName =
                GetPluginNameFromPolicyName(MessageConstant.SMARTCARD_POLICY_NAME);
            var pluginSummary = new PluginSummary(
                (int)PluginType.SmartCard,
                pluginName,
                !ShouldPluginAutoStart.Contains(pluginName));
            var pluginDetails = pluginSummary.ConstructDetails();
            // Passes true here, against false in LoadPluginsWithPolicies. Only this path sets
            // LoadedInControlChannel, which StopSmartCardPlugin requires before it stops anything.
            // A failed setup is logged and thrown as CouldNotLoadAvailablePlugins.
            if (pluginDetails.SetupPlugin(true))
            {
                this.AvailablePlugins.Add(pluginDetails);
                pluginDetails.LoadedInControlChannel = true;
                return;
            }

            Log.Error("Unable to load SmartCard plugin");
            throw new WorkspacesClientException(
                ErrorCode.CouldNotLoadAvailablePlugins,
                "Unable to load the SmartCard plugin"
            );
        }

        public override void StopSmartCardPlugin()
        {
            Log.Debug("Stopping SmartCard plugin");
            // Only a started plugin that was loaded through LoadSmartCardPlugin is stopped here;
            // one loaded during the session is left running.
            if (SmartCardPlugin == null || !SmartCardPlugin.Started)
            {
                Log.Debug("SmartCard plugin is null or already stopped");
                return;
            }

            if (!SmartCardPlugin.LoadedInControlChannel)
            {
                Log.Debug("In-session SmartCard plugin can't be stopped here");
                return;
            }

            Log.Debug("Stopping pre-session SmartCard plugin");
            // The steps run in this order: stop, deregister from the control channel,
            // deinitialize, then remove from AvailablePlugins. Once the entry is removed,
            // SmartCardPlugin returns null.
            SmartCardPlugin?.Stop();

            if (SmartCardPlugin?.Plugin != null) HighlanderWrapper.control_plugin_deregister(SmartCardPlugin.Plugin);

            SmartCardPlugin?.DeInitialize();
            AvailablePlugins?.Remove(SmartCardPlugin);
        }

        /// <summary>
        /// The cast yields null if the first SmartCard entry is not a PluginDetails, and
        /// StopSmartCardPlugin treats that as no plugin.
        /// </summary>
        public PluginDetails SmartCardPlugin =>
            AvailablePlugins.FirstOrDefault(p => p.PluginType == PluginType.SmartCard) as PluginDetails;

        public IPluginDetails VideoInPlugin =>
            AvailablePlugins.FirstOrDefault(p => p.PluginType == PluginType.VideoIn);

        public IPluginDetails AudioInPlugin =>
            AvailablePlugins.FirstOrDefault(p => p.PluginType == PluginType.AudioIn);

        public UsbPlugin USBRemoterPlugin =>
            AvailablePlugins.FirstOrDefault(p => p.PluginType == PluginType.USBRemoter) as UsbPlugin;

        private bool IsVideoInProtocolSupported(Version version)
        {
            // Version compares major, minor, build and revision in turn, so 10.0.14342.0 fails and
            // 10.0.19045.0 passes.
            return version >= _minimumVideoInProtocolOsVersion;
        }
    }
}
