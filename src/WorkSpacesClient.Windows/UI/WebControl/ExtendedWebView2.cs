/*
 * Wraps the WPF WebView2 control so callers can initialize it from a settings object, navigate,
 * run scripts, read or delete cookies, and receive messages posted by page script. InitializeAsync
 * must complete before the other instance members, which throw InvalidOperationException until it
 * has. It waits out a two-second gap after a control of the same settings group was disposed,
 * builds a browser environment from the runtime folder beside the executable, and makes up to two
 * attempts. The completion handler then copies the settings onto the browser, registers the script
 * callback object and hooks certificate, permission and new-window events. Static fields shared by
 * all instances track per-group dispose times and whether the first initialization has happened.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using WorkSpacesClient.Common.Constants;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.Services.Metrics;
using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;

namespace WorkSpacesClient.Windows.UI.WebControl
{
    public class ExtendedWebView2 : Microsoft.Web.WebView2.Wpf.WebView2, IExtendedWebView2
    {
        #region Fields

        /// <summary>
        /// Runtime folder name, joined to the executable's directory by GetBrowserExecutableFolder;
        /// both the version probe and environment creation read from it.
        /// </summary>
        private const string WebView2RuntimeSubFolder = "WebView2";
        private static readonly object _firstInitializeLock = new object();
        /// <summary>
        /// Process-wide flag, shared by every instance, that IsFirstInitialize clears after the
        /// first successful initialization so the version log and cookie wipe happen once.
        /// </summary>
        private static bool _firstInitialize = true;
        /// <summary>
        /// Maps a settings group name to the time its last control was disposed. Dispose adds an
        /// entry only if none exists, and InitializeAsync removes it after waiting, so each dispose
        /// delays at most one later initialization.
        /// </summary>
        private static readonly Dictionary<string, DateTime> WebView2DisposedLookup = new();
        /// <summary>
        /// Minimum gap between disposing a control and initializing another in the same group;
        /// CalculateWebView2InitializeTimeoutInMillis subtracts the elapsed time from it.
        /// </summary>
        private static readonly TimeSpan MaxWaitingTimeForDisposeWebView2 = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Total attempts, counting the first, that InitializeAsync makes to create the environment
        /// and core.
        /// </summary>
        private static readonly int MaxInitializationTryCount = 2;
        private static readonly TimeSpan MaxWaitingTimeForInitWebView2Retry = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Set only after a successful InitializeAsync and cleared first thing in Dispose;
        /// EnsureInitialized checks it to guard the public members.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Handlers run in registration order for each message from page script; duplicates are
        /// kept and called once per registration.
        /// </summary>
        private readonly List<Action<string>> _callbackActions = new List<Action<string>>();
        private ExtendedWebView2Settings _settings;
        /// <summary>
        /// Assigned on each attempt; Dispose leaves it alone.
        /// </summary>
        private CoreWebView2Environment _webViewEnv;

        #endregion Fields

        #region Constructors

        public ExtendedWebView2()
        {
            // Subscribed here rather than in InitializeAsync so the handler is in place before
            // EnsureCoreWebView2Async raises the event; Dispose removes it.
            CoreWebView2InitializationCompleted += ExtendedWebView2_CoreWebView2InitializationCompleted;
        }

        #endregion Constructors

        #region Properties

        public bool IsInstalled => IsWebView2Installed();

        public bool IsWebViewCoreInitialized => _initialized;

        /// <summary>
        /// Script path to the host object registered as "JsCallbackObject" in the completion
        /// handler; it resolves only when host objects are allowed.
        /// </summary>
        public string JsNativeCallFunction => "window.chrome.webview.hostObjects.JsCallbackObject.PostMessage";

        #endregion Properties

        #region Methods

        /// <summary>
        /// Settings are stored before anything else because the completion handler,
        /// CreateWebView2Environment and Dispose all read _settings. A second call on the same
        /// instance throws even though the first succeeded.
        /// </summary>
        public async Task InitializeAsync(ExtendedWebView2Settings settings)
        {
            if (settings == null) throw new WorkspacesClientException(ErrorCode.WebView2InitFailed, "ExtendedWebView2Settings is null");
            _settings = settings;

            if (!IsInstalled)
            {
                throw new WorkspacesClientException(ErrorCode.WebView2NotInstalled);
            }

            if (_initialized)
            {
                throw new WorkspacesClientException(ErrorCode.WebView2InitFailed, "WebView2 control already initialized.");
            }

            string browserExeFolder = GetBrowserExecutableFolder();
            string version = GetWebView2Version();
            string userDataFolder = _settings.UserDataFolder;

            // Logged only until the first successful initialization in the process, to avoid
            // repeating environment details for every control.
            if (_firstInitialize) Log.Debug("Initializing WebView2 (version: {0}, browserExeFolder: {1}, userDataFolder: {2})", version, browserExeFolder, userDataFolder);

            // Wait until at least 2 seconds have passed since the previous WebView2 of the same group was disposed
            var settingsGroupName = GetSettingGroupName(_settings);
            // Example: if the same group was disposed 500 ms ago, this returns 2000 - 500 = 1500
            // and the method waits 1.5 s; after more than 2 s it returns 0 and no delay happens.
            var waitingTimeInMillis = CalculateWebView2InitializeTimeoutInMillis(settingsGroupName);
            if (waitingTimeInMillis > 0)
            {
                Log.Debug($"WebView2[{settingsGroupName}] waits for {waitingTimeInMillis} milli seconds for previous webview2 control to be finalized");
                await Task.Delay(waitingTimeInMillis).ConfigureAwait(true);
            }
            // Removing the entry means the next control in this group is not delayed again unless
            // another dispose records a new time.
            if (WebView2DisposedLookup.ContainsKey(settingsGroupName))
            {
                WebView2DisposedLookup.Remove(settingsGroupName);
            }

            // Collects one line per failed attempt; the combined text becomes the error-reason
            // dimension of the fault metric.
            var errorReasons = new StringBuilder();
            WorkspacesClientException? webView2Exception = null;
            var tryCounter = 1;

            while (tryCounter <= MaxInitializationTryCount)
            {
                try
                {
                    // A fresh environment is created on every attempt rather than reusing one from
                    // a failed try.
                    _webViewEnv = await CreateWebView2Environment(browserExeFolder, userDataFolder).ConfigureAwait(true);
                    await EnsureCoreWebView2Async(_webViewEnv).ConfigureAwait(true);
                    // Clearing the exception here lets a second attempt succeed after the first
                    // failed, so the check after the loop sees success.
                    webView2Exception = null;
                    break;
                }
                catch (Exception ex)
                {
                    Log.Error("WebView initialization failed (componentName: {0}, tryNumber: {1}).", settingsGroupName, tryCounter, ex);
                    errorReasons.AppendLine($"TryNumber: {tryCounter},  ExceptionMessage: {ex.Message}");
                    webView2Exception = ConvertWebView2InitializationException(ex);
                    // An "Operation aborted" message, an InvalidOperationException or an
                    // ObjectDisposedException ends the loop at once; other failures get one more
                    // try.
                    if (webView2Exception.ErrorCode == ErrorCode.WebView2InitOperationAborted || !IsWebView2InitializationExceptionRetriable(ex))
                    {
                        break;
                    }

                    // The delay is skipped after the last attempt so the failure surfaces without
                    // waiting another five seconds.
                    if (tryCounter < MaxInitializationTryCount)
                    {
                        Log.Info("Waiting for {0} seconds before retrying to initialize the Webview2 {1} component", MaxWaitingTimeForInitWebView2Retry.Seconds, settingsGroupName);
                        await Task.Delay(MaxWaitingTimeForInitWebView2Retry).ConfigureAwait(true);
                    }
                }
                tryCounter++;
            }

            // Success on the first try leaves the counter at 1; two failures leave it at 3, so
            // clamping reports 2, the number of attempts actually made.
            tryCounter = Math.Min(tryCounter, MaxInitializationTryCount);
            if (webView2Exception != null)
            {
                EmitWebView2InitializationErrorMetric(settingsGroupName, errorReasons.ToString(), tryCounter);
                throw webView2Exception;
            }
            else
            {
                EmitWebView2InitializationSuccessMetric(settingsGroupName, tryCounter);
            }

            // Only reached on success, since any remaining exception was rethrown above.
            _initialized = true;

            if (IsFirstInitialize())
            {
                Log.Info("WebView2 initialized successfully (version: {0}, browserExeFolder: {1}, userDataFolder: {2})", version, browserExeFolder, userDataFolder);
                // Because this sits inside the first-initialize branch, a cookie wipe requested by
                // a later control's settings does not run here.
                if (settings.DeleteAllCookiesWhenInitialize) DeleteAllCookies();
            }
        }

        /// <summary>
        /// Classifies by message text, case-insensitively; any message containing "Operation
        /// aborted" maps to the aborted code, everything else to the generic failure code, with the
        /// original exception kept as inner.
        /// </summary>
        private static WorkspacesClientException ConvertWebView2InitializationException(Exception ex)
        {
            var errorCode = ex.Message.Contains("Operation aborted", StringComparison.OrdinalIgnoreCase)
                ? ErrorCode.WebView2InitOperationAborted
                : ErrorCode.WebView2InitFailed;

            return new WorkspacesClientException(ex, errorCode);
        }

        private static bool IsWebView2InitializationExceptionRetriable(Exception ex)
        {
            // InvalidOperationException and ObjectDisposedException are treated as final; every
            // other exception type is retried.
            return ex is not InvalidOperationException && ex is not ObjectDisposedException;
        }

        private static void EmitWebView2InitializationSuccessMetric(string settingsGroupName, int tryCount)
        {
            Metric.Emit(
                operation: Operation.WebView2Init,
                metricResult: MetricResult.Success,
                extraDimensions: new[]
                {
                    new KeyValuePair<Dimension, string>(Dimension.SettingsGroupName, settingsGroupName),
                    new KeyValuePair<Dimension, string>(Dimension.TryCounterNumber, $"{tryCount}")
                });
        }

        private static void EmitWebView2InitializationErrorMetric(string settingsGroupName, string errorReason, int tryCount)
        {
            Metric.Emit(
                operation: Operation.WebView2Init,
                metricResult: MetricResult.Fault,
                extraDimensions: new[]
                {
                    new KeyValuePair<Dimension, string>(Dimension.SettingsGroupName, settingsGroupName),
                    new KeyValuePair<Dimension, string>(Dimension.ErrorReason, errorReason),
                    new KeyValuePair<Dimension, string>(Dimension.TryCounterNumber, $"{tryCount}")
                });
        }

        private static string GetSettingGroupName(ExtendedWebView2Settings settings)
        {
            // A null settings object or group name becomes an empty name, and trimming makes "A"
            // and " A " share one group and one dispose entry.
            return (settings?.SettingGroupName ?? "").Trim();
        }

        private static int CalculateWebView2InitializeTimeoutInMillis(string settingGroupName)
        {
            // The key check is exact-case, so a lookup only proceeds when an entry with this exact
            // name exists.
            if (WebView2DisposedLookup.ContainsKey(settingGroupName))
            {
                var now = DateTime.Now;
                var previousDisposeTime = WebView2DisposedLookup.First(x => settingGroupName.Equals(x.Key, StringComparison.InvariantCultureIgnoreCase)).Value;
                // If the clock moved backwards so the recorded time is in the future, elapsed time
                // counts as zero and the full two seconds are returned.
                var elapsedTime = now > previousDisposeTime ? now - previousDisposeTime : TimeSpan.FromMilliseconds(0);
                return (int)Math.Max(MaxWaitingTimeForDisposeWebView2.TotalMilliseconds - elapsedTime.TotalMilliseconds, 0);
            }

            return 0;
        }

        /// <summary>
        /// Returns true for exactly the first caller that sees the flag set, then clears it for all
        /// instances.
        /// </summary>
        private static bool IsFirstInitialize()
        {
            if (!_firstInitialize) return false;
            lock (_firstInitializeLock) _firstInitialize = false;
            return true;
        }

        public void SetBrowserUrl(Uri uri)
        {
            if (uri == null) return;
            EnsureInitialized();
            // Navigates to the absolute form of the URI; a null URI returns before the
            // initialization check, so it never throws.
            CoreWebView2.Navigate(uri.AbsoluteUri);
        }

        public async Task<string> GetBrowserHtml()
        {
            EnsureInitialized();
            // Without a dispatcher there is no UI thread to run script on, so an empty string
            // stands in for the page content.
            if (Dispatcher != null)
            {
                return await Dispatcher.Invoke(async () =>
                    await EvaluateJavaScriptAsync(JavascriptInjector.RetrievePageContent).ConfigureAwait(true)).ConfigureAwait(true);
            }
            else
                return string.Empty;
        }

        public async Task<string> EvaluateJavaScriptAsync(string script)
        {
            EnsureInitialized();
            if (string.IsNullOrWhiteSpace(script))
            {
                Log.Warning("Javascript to be executed is null or empty");
                return string.Empty;
            }

            // Script execution is marshalled onto the application's UI thread; the inner task
            // carries the script result back out.
            var task = Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    var result = await ExecuteScriptAsync(script).ConfigureAwait(true);
                    // Raw results come back JSON-encoded, so the surrounding quotes are stripped
                    // first and escapes decoded second; the reverse order would decode the quote
                    // characters themselves.
                    return UnescapeJavaScriptResult(RemoveEnclosingQuotes(result));
                }
                catch (Exception ex)
                {
                    // After a script failure a trivial probe decides the outcome: if the browser
                    // still answers, the original exception is rethrown; if not, the failure is
                    // logged and an empty string returned.
                    if (await IsWebView2InValidState().ConfigureAwait(true))
                    {
                        throw;
                    }
                    Log.Error("ExecuteScriptAsync failed since WebView2 is not in a valid state (error: {0}) ", ex.Message, ex);
                    return string.Empty;
                }
            }
            ).Result;

            return await task.ConfigureAwait(true);
        }

        /// <summary>
        /// Returns false without emitting a metric when the core is null; otherwise the result of
        /// running "1+1" decides validity and is recorded as a success or fault metric for the
        /// settings group.
        /// </summary>
        private async Task<bool> IsWebView2InValidState()
        {
            var settingsGroupName = GetSettingGroupName(_settings);
            try
            {
                if (CoreWebView2 == null) return false;

                await ExecuteScriptAsync("1+1").ConfigureAwait(true);
                Metric.Emit(Operation.WebView2ExecuteScriptStatus, MetricResult.Success,
                    new KeyValuePair<Dimension, string>(Dimension.SettingsGroupName, settingsGroupName));

                return true;
            }
            catch (Exception ex)
            {
                Log.Error("WebView2 ExecuteScript cannot be used since it is not in a valid state (componentName: {0}, error: {1})", settingsGroupName, ex.Message, ex);
                Metric.Emit(Operation.WebView2ExecuteScriptStatus, MetricResult.Fault,
                    new KeyValuePair<Dimension, string>(Dimension.SettingsGroupName, settingsGroupName),
                    new KeyValuePair<Dimension, string>(Dimension.ErrorMessage, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Example: a trimmed result of "\"abc\"" becomes abc. The length check keeps a lone quote
        /// character from matching as both ends. Unquoted input is returned as originally given,
        /// not trimmed.
        /// </summary>
        private static string RemoveEnclosingQuotes(string text)
        {
            var result = (text ?? "").Trim();
            //A bug in webview2 causes the results from webview2 excutescript always be cosidered as surrounded by double quote
            if (result.StartsWith("\"", StringComparison.InvariantCulture) && result.EndsWith("\"", StringComparison.InvariantCulture) && result.Length > 1)
            {
                result = result.Remove(0, 1);
                var lastIndexOfDoubleQuote = result.LastIndexOf('"');
                return result.Remove(lastIndexOfDoubleQuote, 1);
            }
            return text;
        }

        /// <summary>
        /// Script execution result may contain unicode characters like \u003Cp \u003E for <p>character. This function 
        /// unescapes such characters to make the text presentable in browser.
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private static string UnescapeJavaScriptResult(string result)
        {
            return Regex.Unescape(result);
        }

        /// <summary>
        /// Callbacks run from JavaScriptCallbackObject.PostMessage through CallbackFromJavascript;
        /// they are all cleared in Dispose.
        /// </summary>
        public void SetupJavaScriptCallback(Action<string> callback)
        {
            _callbackActions.Add(callback);
        }

        public async Task<IEnumerable<System.Net.Cookie>> GetCookies(Uri uri)
        {
            EnsureInitialized();

            var cookies = new List<System.Net.Cookie>();
            if (CoreWebView2?.CookieManager != null)
            {
                try
                {
                    // A null URI passes null to the cookie manager instead of throwing here.
                    var webview2Cookies = await CoreWebView2.CookieManager.GetCookiesAsync(uri?.AbsoluteUri).ConfigureAwait(true);
                    if (webview2Cookies != null)
                    {
                        foreach (var webview2Cookie in webview2Cookies)
                        {
                            // Only name, value and path are copied; domain, expiry and flags of
                            // the browser cookie are not carried over.
                            cookies.Add(new System.Net.Cookie(webview2Cookie.Name, webview2Cookie.Value, webview2Cookie.Path));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and swallowed, so callers receive an empty or partially
                    // filled list rather than an exception.
                    Log.Warning($"WebView2.GetCookiesAsync threw exception. Continuing with error: {ex.Message}", ex);
                }
            }
            return cookies;
        }

        public void DeleteAllCookies()
        {
            EnsureInitialized();
            if (CoreWebView2?.CookieManager != null)
            {
                Log.Debug("WebView2 DeleteAllCookies");
                CoreWebView2.CookieManager.DeleteAllCookies();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Cleared before disposal so any later call through EnsureInitialized throws
            // InvalidOperationException.
            _initialized = false;
            if (disposing)
            {
                CoreWebView2InitializationCompleted -= ExtendedWebView2_CoreWebView2InitializationCompleted;
                if (CoreWebView2 != null)
                {
                    CoreWebView2.ClientCertificateRequested -= CoreWebView2_ClientCertificateRequested;
                    CoreWebView2.PermissionRequested -= CoreWebView2_PermissionRequested;
                }
                _callbackActions.Clear();
                var settingGroupName = GetSettingGroupName(_settings);
                // An existing entry keeps its earlier time, so the wait in InitializeAsync is
                // measured from the first unconsumed dispose in the group.
                if (!WebView2DisposedLookup.ContainsKey(settingGroupName))
                {
                    WebView2DisposedLookup.Add(settingGroupName, DateTime.Now);
                }
                _settings = null;
                //We should not Dispose webview2 environment here, since it is a shared component and
                //should be disposed once when the application exits.
            }
            base.Dispose(disposing);
        }

        private void CallbackFromJavascript(string message)
        {
            // Each registered handler receives the same message, in the order it was added; an
            // exception from one stops the rest.
            foreach (var action in _callbackActions)
            {
                action.Invoke(message);
            }
        }

        private void EnsureInitialized()
        {
            if (!_initialized)
            {
                throw new InvalidOperationException("WebView2 control not initialized.");
            }
        }

        private async Task<CoreWebView2Environment> CreateWebView2Environment(string browserExecutableFolder, string userDataFolder)
        {
            // The mode string picks the browser argument: "direct" forces no proxy,
            // "fixed_servers" builds host:port, and "system" matches no case, so no proxy argument
            // is passed and the browser keeps its default proxy behavior.
            var proxyMode = ParseProxyMode(_settings?.ProxySettings);
            string proxyArguments = null;
            switch (proxyMode)
            {
                case "direct":
                    proxyArguments = "--proxy-server=\"direct://\"";
                    break;
                case "fixed_servers":
                    // Example: address A and port 8080 produce --proxy-server=A:8080.
                    proxyArguments = "--proxy-server=" + _settings?.ProxySettings?.ProxyAddress + ":" + _settings?.ProxySettings?.ProxyPort;
                    break;

            }
            return await CoreWebView2Environment.CreateAsync(browserExecutableFolder, userDataFolder,
                new CoreWebView2EnvironmentOptions(proxyArguments)).ConfigureAwait(true);
        }

        private static string GetCurrentProcessDirectory()
        {
            return Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        }

        /// <summary>
        /// A null settings object and any unrecognized proxy type both fall back to "direct".
        /// </summary>
        private static string ParseProxyMode(ProxySettings? proxySettings)
        {
            if(proxySettings == null)
            {
                Log.Debug("Received null proxySettings, No proxy will be used for WebView2 browser");
                return "direct";
            }    
            switch (proxySettings.ProxyType) 
           {
                case ProxyType.System:
                    Log.Debug("OS level proxy will be used for WebView2 browser");
                    return "system";
                case ProxyType.FixedProxy:
                    Log.Debug("Custom proxy will be used for WebView2 browser. Proxy Address: " + proxySettings.ProxyAddress + ", Proxy Port: " + proxySettings.ProxyPort);
                    return "fixed_servers";
                default:
                    Log.Debug("No proxy will be used for WebView2 browser");
                    return "direct";
            }
        }

        private static bool IsWebView2Installed()
        {
            // A null version is treated like an empty one; only a non-blank string counts as
            // installed.
            var version = GetWebView2Version() ?? "";
            return !string.IsNullOrEmpty(version.Trim());
        }

        public static string GetBrowserExecutableFolder()
        {
            return Path.Combine(GetCurrentProcessDirectory(), WebView2RuntimeSubFolder);
        }

        public static string GetWebView2Version()
        {
            string version;
            var webview2RuntimeFolderPath = GetBrowserExecutableFolder();
            try
            {
                // Asks for the runtime version in the app-local folder, not a system-wide
                // installation.
                version = CoreWebView2Environment.GetAvailableBrowserVersionString(webview2RuntimeFolderPath);
            }
            catch (Exception ex)
            {
                var osPlatform = Environment.OSVersion?.Platform;
                var osMajorVersion = Environment.OSVersion?.Version?.Major ?? 0;
                Log.Warning("CoreWebView2Environment.GetAvailableBrowserVersionString failed (" +
                    $"ErrorMessge: ${ex.Message}, OS-Platform: {osPlatform}, Os-Version: {osMajorVersion})");
                version = string.Empty;
                // On Windows NT with a major version below 10 the failure yields "Unknown" instead
                // of empty, so IsWebView2Installed still reports true and initialization is
                // attempted.
                if (osPlatform == PlatformID.Win32NT && osMajorVersion < 10)
                    version = "Unknown"; //WebView2 unknown version is known to happen on Windows 7 & 8
            }

            return version;
        }

        private void ExtendedWebView2_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // A failed initialization is rethrown from the handler, using the reported exception
            // when there is one.
            if (!e.IsSuccess)
            {
                Log.Warning("WebView2 initialization failed with an exception: {0}", e.InitializationException);
                if (e.InitializationException != null)
                {
                    throw e.InitializationException;
                }
                throw new ApplicationException("WebView2 initialization failed");
            }

            // The host object is registered only when host objects are allowed; without it,
            // JsNativeCallFunction has nothing to call.
            if(_settings.AreHostObjectsAllowed)
            {
                CoreWebView2.AddHostObjectToScript("JsCallbackObject", new JavaScriptCallbackObject(this));
            }
            CoreWebView2.ClientCertificateRequested += CoreWebView2_ClientCertificateRequested;
            CoreWebView2.PermissionRequested += CoreWebView2_PermissionRequested;
            CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;

            // Each setting is copied from the caller's settings object onto the live browser
            // settings.
            var settings = CoreWebView2.Settings;
            settings.IsScriptEnabled = _settings.IsScriptEnabled;
            settings.AreHostObjectsAllowed = _settings.AreHostObjectsAllowed;
            settings.IsWebMessageEnabled = _settings.IsWebMessageEnabled;
            settings.IsZoomControlEnabled = _settings.IsZoomControlEnabled;
            settings.AreBrowserAcceleratorKeysEnabled = _settings.AreBrowserAcceleratorKeysEnabled;
            settings.IsPinchZoomEnabled = _settings.IsPinchZoomEnabled;
            settings.IsSwipeNavigationEnabled = _settings.IsSwipeNavigationEnabled;
            settings.IsStatusBarEnabled = _settings.IsStatusBarEnabled;
            settings.AreDefaultContextMenusEnabled = _settings.AreDefaultContextMenusEnabled;
            settings.IsBuiltInErrorPageEnabled = _settings.IsBuiltInErrorPageEnabled;
            settings.AreDefaultScriptDialogsEnabled = _settings.AreDefaultScriptDialogsEnabled;
            settings.IsGeneralAutofillEnabled = _settings.IsGeneralAutofillEnabled;
            settings.IsPasswordAutosaveEnabled = _settings.IsPasswordAutosaveEnabled;
            settings.AreDevToolsEnabled = _settings.AreDevToolsEnabled;
        }

        public event EventHandler<CertificateSelectedEventArgs> CertificateSelected;

        public event EventHandler<CoreWebView2PermissionRequestedEventArgs> PermissionRequested;

        public event EventHandler<NewWindowRequestedEventArgs> NewWindowRequested;

        private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // Marking the request handled stops WebView2 from opening its own window; the request
            // is only forwarded when someone subscribes.
            e.Handled = true;

            if (NewWindowRequested != null)
            {
                NewWindowRequested(this, new NewWindowRequestedEventArgs(e.Uri, e.IsUserInitiated));
            }
        }

        private void CoreWebView2_PermissionRequested(
            object sender,
            CoreWebView2PermissionRequestedEventArgs e)
        {
            // A subscriber takes full control of the decision; the built-in camera and microphone
            // denial applies only when nobody subscribes.
            if(PermissionRequested != null)
            {
                PermissionRequested(this, e);
                return;
            }
            else
            {
                // Without a subscriber only camera and microphone requests are denied; other
                // permission kinds keep the state WebView2 gave them.
                if (e.PermissionKind == CoreWebView2PermissionKind.Camera)
                {
                    e.State = CoreWebView2PermissionState.Deny;
                }

                if (e.PermissionKind == CoreWebView2PermissionKind.Microphone)
                {
                    e.State = CoreWebView2PermissionState.Deny;
                }
            }
        }

        // This Event Handler gets triggered when certificates are requested for mTLS network requests.
        private void CoreWebView2_ClientCertificateRequested(object sender, CoreWebView2ClientCertificateRequestedEventArgs e)
        {
            Log.Debug("WebView2 Browser ClientCertificateRequested called while accessing host : " + e.Host + " and port : " + e.Port);

            try
            {
                using CoreWebView2Deferral deferral = e.GetDeferral(); // Required as we get a UI window for user to select certificate
                e.Handled = true; // Required to indicate that the event is being handled

                IReadOnlyList<CoreWebView2ClientCertificate>? availableCertificates = e.MutuallyTrustedCertificates; // Reads trusted certificates
                // Only smart-card certificates among the mutually trusted ones are offered; an
                // empty or null list ends with the error path.
                var trustedCertificates = availableCertificates?.Where(c => c.Kind == CoreWebView2ClientCertificateKind.SmartCard).ToList();
                if (trustedCertificates == null || trustedCertificates.Count == 0)
                {
                    HandleClientCertificateSelectionError("No valid certificates found for user.", MetricResult.Fault);
                    return;
                }

                if (TryGetSelectedCertificateFromUser(trustedCertificates, out KeyValuePair<X509Certificate2, CoreWebView2ClientCertificate> selectedCertificate))
                {
                    X509Certificate2 certificate = selectedCertificate.Key;
                    e.SelectedCertificate = selectedCertificate.Value; // specifies the certificate that WebView2 will use for the TLS client authentication
                    // Subscribers receive the chosen certificate on success; every failure path
                    // raises the same event with null arguments instead.
                    CertificateSelected?.Invoke(this, new CertificateSelectedEventArgs(certificate));
                    Log.Debug("User selected certificate Name : " + certificate.GetNameInfo(X509NameType.SimpleName, true) + ", Subject : " + certificate.Subject);
                    Metric.Emit(Operation.CertificateSelectionInWebview2, MetricResult.Success);
                }
                else // User did not select certificate.
                {
                    HandleClientCertificateSelectionError("No certificate was selected by user.", MetricResult.Fault);
                }
            }
            catch (Exception exception)
            {
                Log.Error($"Exception : {exception}");
                // Exceptions from the picker or the lookup are reported as an exception metric
                // instead of propagating out of the event handler.
                HandleClientCertificateSelectionError("Exception encountered while trying to get user to select a certificate.", MetricResult.Exception);
            }
        }

        private static bool TryGetSelectedCertificateFromUser(List<CoreWebView2ClientCertificate> trustedCertificates, out KeyValuePair<X509Certificate2, CoreWebView2ClientCertificate> result)
        {
            result = default;
            // Maps each converted certificate back to the WebView2 object it came from, so the one
            // picked in the dialog can be handed back to WebView2.
            var x509CertificatesMap = new Dictionary<X509Certificate2, CoreWebView2ClientCertificate>();

            var x509Certificates = new X509Certificate2Collection();
            foreach (var trustedCertificate in trustedCertificates)
            {
                X509Certificate2 x509Certificate = trustedCertificate.ToX509Certificate2();
                x509CertificatesMap.Add(x509Certificate, trustedCertificate);
                x509Certificates.Add(x509Certificate);
            }

            // The process's main window handle parents the dialog, keeping it modal to the
            // application window.
            var hwnd = Process.GetCurrentProcess().MainWindowHandle;
            // Prompt user to select certificate to use
            var certCollection = X509Certificate2UI.SelectFromCollection(
                x509Certificates,
                LocalizedStrings.CERTIFICATE_DIALOG_TITLE,
                LocalizedStrings.CERTIFICATE_DIALOG_DESCRIPTION,
                X509SelectionFlag.SingleSelection, hwnd);

            // SingleSelection returns at most one certificate; an empty collection means the user
            // cancelled.
            if (certCollection.Count > 0) // user successfully selected certificate
            {
                X509Certificate2 selectedCertificate = certCollection[0];
                // The indexer throws KeyNotFoundException if the returned certificate does not
                // match a key, which the caller's catch turns into an exception metric.
                var clientCertificate = x509CertificatesMap[selectedCertificate];
                result = new KeyValuePair<X509Certificate2, CoreWebView2ClientCertificate>(selectedCertificate, clientCertificate);

                return true;
            }
            else
            {
                return false;
            }
        }

        private void HandleClientCertificateSelectionError(string message, MetricResult result)
        {
            Log.Warning("Issues with selecting client certificate. " + message);

            // Passing null tells subscribers that no certificate was selected.
            CertificateSelected?.Invoke(this, null);
            Metric.Emit(Operation.CertificateSelectionInWebview2, result);
        }

        #endregion Methods

        /// <summary>
        /// Exposed to page script through AddHostObjectToScript; ComVisible lets WebView2 marshal
        /// calls into it.
        /// </summary>
        [ComVisible(true)]
        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
        public class JavaScriptCallbackObject
        {
            #region Fields

            private ExtendedWebView2 _webview2;

            #endregion Fields

            #region Constructors

            public JavaScriptCallbackObject(ExtendedWebView2 webview2)
            {
                _webview2 = webview2;
            }

            #endregion Constructors

            #region Methods

            public void PostMessage(string msg)
            {
                // Each message posted from script fans out to every handler registered via
                // SetupJavaScriptCallback on the owning control.
                _webview2.CallbackFromJavascript(msg);
            }

            #endregion Methods
        }
    }
}
