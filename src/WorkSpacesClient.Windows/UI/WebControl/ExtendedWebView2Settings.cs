/*
 * Holds the setup of an ExtendedWebView2. The constructor fixes the group name, proxy, user data
 * folder, cookie reset and the script, host-object and web-message switches, and these cannot
 * change afterwards. The remaining browser feature switches are settable properties that callers
 * adjust after construction.
 */
using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;

namespace WorkSpacesClient.Windows.UI.WebControl
{
    /// <summary>How an <see cref="ExtendedWebView2"/> is set up: its group, proxy, data folder and browser features.</summary>
    public class ExtendedWebView2Settings
    {
        /// <summary>
        /// The enableScript argument is stored in IsScriptEnabled, and arguments come in a
        /// different order from the properties, so callers must match parameter positions, not
        /// property order.
        /// </summary>
        public ExtendedWebView2Settings(
            string settingGroupName,
            ProxySettings proxySettings,
            bool enableScript,
            bool areHostObjectsAllowed,
            bool isWebMessageEnabled,
            string userDataFolder,
            bool deleteAllCookiesWhenInitialize)
        {
            SettingGroupName = settingGroupName;
            ProxySettings = proxySettings;
            IsScriptEnabled = enableScript;
            AreHostObjectsAllowed = areHostObjectsAllowed;
            IsWebMessageEnabled = isWebMessageEnabled;
            UserDataFolder = userDataFolder;
            DeleteAllCookiesWhenInitialize = deleteAllCookiesWhenInitialize;
        }

        public string SettingGroupName { get; }

        public ProxySettings ProxySettings { get; }

        public string UserDataFolder { get; }

        public bool DeleteAllCookiesWhenInitialize { get; }

        public bool IsScriptEnabled { get; }

        public bool AreHostObjectsAllowed { get; }

        public bool IsWebMessageEnabled { get; }

        /// <summary>
        /// Every switch from here down reads false on a new instance until a caller sets it, so
        /// zoom, dev tools, context menus and the rest start out off.
        /// </summary>
        public bool IsZoomControlEnabled { get; set; }

        public bool AreBrowserAcceleratorKeysEnabled { get; set; }

        public bool IsPinchZoomEnabled { get; set; }

        public bool IsSwipeNavigationEnabled { get; set; }

        public bool IsStatusBarEnabled { get; set; }

        public bool AreDefaultContextMenusEnabled { get; set; }

        public bool IsBuiltInErrorPageEnabled { get; set; }

        public bool AreDefaultScriptDialogsEnabled { get; set; }

        public bool IsGeneralAutofillEnabled { get; set; }

        public bool IsPasswordAutosaveEnabled { get; set; }

        public bool AreDevToolsEnabled { get; set; }
    }
}
