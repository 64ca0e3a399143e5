using WorkSpacesClient.Common.InSession.Highlander.Message;

namespace WorkSpacesClient.Common.InSession.Plugins
{
    /// <summary>
    /// Loads the WSP plugins the host's policies allow and unloads them at the end of the session.
    /// </summary>
    public abstract class HighlanderPluginLoaderBase
    {
        /// <summary>
        /// Plugins that wait to be started by the client instead of starting when the host initializes them.
        /// </summary>
        protected static readonly IReadOnlyCollection<string> ShouldPluginAutoStart = new[] { "smart_card" };

        public abstract void LoadPluginsWithPolicies(Dictionary<string, int> policies);

        public abstract void CleanUpPlugins();

        protected abstract void DeregisterPlugin(int channelId);

        public abstract void LoadSmartCardPlugin();

        public abstract void StopSmartCardPlugin();

        protected string GetPluginNameFromPolicyName(string policyName)
        {
            return policyName.StartsWith(MessageConstant.POLICY_PREFIX, StringComparison.Ordinal)
                ? policyName.Substring(MessageConstant.POLICY_PREFIX.Length)
                : policyName;
        }
    }
}
