/*
 * Hosts two embedded WebView2 browsers for a sign-in screen: one shows the remote authentication
 * page and the other shows a legal banner built from local HTML. A view model, attached through
 * DataContextChanged, drives the main viewer for its URL, cookies, script evaluation and password
 * retrieval. Messages from page script pass first through the password retriever and then to the
 * callback registered by SetupJSCallback. Navigation events record the latest navigation id and
 * URI so that a script rewriting XHR open arguments is injected only when the configured page
 * finishes loading. InitializeAsync must run before the URL and legal-text calls take effect, and
 * Dispose detaches handlers and releases both viewers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using WorkSpacesClient.Common.Constants;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.UI.WebControl;
using WorkSpacesClient.Windows.ipc.model;

namespace WorkSpacesClient.Windows.UseCases.Authenticate.WarpDriveAuthentication
{
    /// <summary>
    /// Interaction logic for WarpDriveAuthenticationWebView.xaml.
    /// </summary>
    public partial class WarpDriveAuthenticationWebView : System.Windows.Controls.UserControl, IWarpDriveAuthenticationWebView
    {
        /// <summary>
        /// Fixed DOM id of the password input that RetrievePasswordAsync always asks the retriever
        /// to read, whatever id the caller passes.
        /// </summary>
        private static readonly string WarpDrivePagePasswordElementId = "wdc_password";

        private static readonly string OverrideXHROpenJavaScript = @"(function(open) {
                var xhrOpenRequestUrl;
                XMLHttpRequest.prototype.open = function(method, url, async, user, password) {
                    xhrOpenRequestUrl = url;
                    var i;
                    for(i = 0; i < arguments.length; i++) {
                        if ((typeof arguments[i] === 'string' || arguments[i] instanceof String ) && arguments[i].indexOf('validateClientSso') > -1) {
                            arguments[i] = 'https://';
                            break;
                        }
                    }
                   open.apply(this, arguments);
                };
            })(XMLHttpRequest.prototype.open)";

        /// <summary>
        /// Set by WarpDriveViewer_NavigationStarting and compared in NavigationCompleted against
        /// _warpDriveUrl. While it is empty, no script is injected.
        /// </summary>
        private string _navigationUri = string.Empty;
        private IWebView2PasswordRetriever _webView2PasswordRetriever;
        private bool _disposed;
        /// <summary>
        /// Receives every script message and every launchBrowser message from the legal banner.
        /// Until SetupJSCallback is called, those messages are dropped.
        /// </summary>
        private Action<string> _callbackAction;
        private X509Certificate2 _selectedCertificate;
        /// <summary>
        /// Kept even when the viewer is not yet initialized, because NavigationCompleted uses it to
        /// recognise the expected page.
        /// </summary>
        private Uri _warpDriveUrl;
        /// <summary>
        /// Id of the most recently started navigation. A completion for an older navigation fails
        /// the match in NavigationCompleted.
        /// </summary>
        private ulong _navigationId;

        public WarpDriveAuthenticationWebView()
        {
            this.InitializeComponent();
            // The retriever is bound to the main viewer, so password reads and the before-unload
            // script act only on the authentication page.
            _webView2PasswordRetriever = new WebView2PasswordRetriever(WarpDriveViewer);
            WarpDriveViewer.CertificateSelected += this.WarpDriveViewer_CertificateSelected;

            // Both viewers share one handler, which suppresses browser shortcuts such as refresh,
            // print and zoom.
            WarpDriveViewer.PreviewKeyDown += WebView2_PreviewKeyDown;
            LegalTextViewer.PreviewKeyDown += WebView2_PreviewKeyDown;
        }

        public WarpDriveAuthenticationWebViewModel ViewModel => this.DataContext as WarpDriveAuthenticationWebViewModel;

        public string JsNativeCallFunction => WarpDriveViewer?.JsNativeCallFunction;

        public async Task InitializeAsync(ProxySettings proxySettings, string appDataFolder, bool deleteAllCookiesWhenInitialize)
        {
            var warpDriveSettings = new ExtendedWebView2Settings(
                "WarpDriveViewer",
                proxySettings,
                true,
                true,
                false,
                appDataFolder,
                deleteAllCookiesWhenInitialize);

            // ConfigureAwait(true) resumes on the UI thread, which the second viewer's
            // initialization needs. The main viewer is initialized first.
            await this.WarpDriveViewer.InitializeAsync(warpDriveSettings).ConfigureAwait(true);

            var legalTextViewerSettings = new ExtendedWebView2Settings(
                "LegalTextViewer",
                proxySettings,
                enableScript: true,
                false,
                false,
                appDataFolder,
                deleteAllCookiesWhenInitialize);

            // Of the three flags for the legal viewer, only script is enabled, so the banner can
            // run script but gets no other options.
            await this.LegalTextViewer.InitializeAsync(legalTextViewerSettings).ConfigureAwait(true);
        }

        public void SetBrowserUrl(Uri url)
        {
            _warpDriveUrl = url;
            // Before initialization, the URL is only stored and nothing navigates to it here.
            if (WarpDriveViewer.IsInitialized)
            {
                WarpDriveViewer.SetBrowserUrl(url);
            }
        }

        public async Task<string> GetBrowserHtml()
        {
            return await WarpDriveViewer.GetBrowserHtml().ConfigureAwait(true);
        }

        public void SetRememberMeOnUi(bool adminEnabled, bool userEnabled)
        {
            if (adminEnabled)
            {
                this.RememberMe.Visibility = Visibility.Visible;
                this.RememberMe.IsChecked = userEnabled;
            }
            else
            {
                this.RememberMe.Visibility = Visibility.Collapsed;
            }
        }

        public void SetLegalText(string legalBannerDescription, bool isCoBranded, string assetsDirectoryUrl)
        {
            // If the viewer is not initialized, the legal text is discarded rather than queued.
            if (LegalTextViewer.IsInitialized)
            {
                var htmlString = CreateLegalBannerHtmlString(legalBannerDescription, isCoBranded, assetsDirectoryUrl);
                LegalTextViewer.NavigateToString(htmlString);
            }
        }

        private static string CreateLegalBannerHtmlString(string content, bool isCoBranded, string assetsDirectoryUrl)
        {
            // The content is inserted as raw HTML, not escaped. The class chosen below sets
            // whether the text sits at the top or the bottom of the banner.
            const string format = "<html><head><meta charset='UTF-8'><link href='{0}' rel='stylesheet' type='text/css'></head><body><div class='Main'><div class='{1}'><div class='LegalText'>{2}</div></div></div></div></body></html>";
            // Plain concatenation, so assetsDirectoryUrl must end with a separator: "assets/"
            // gives "assets/legalTextStyles.css".
            var css = string.Format(CultureInfo.InvariantCulture, "{0}legalTextStyles.css", assetsDirectoryUrl);
            string cssClass = isCoBranded ? "BottomAlign" : "TopAlign";

            return string.Format(CultureInfo.InvariantCulture, format, css, cssClass, content);
        }

        public async Task<string> EvaluateJavaScriptAsync(string js)
        {
            // Returns an empty string once Dispose has cleared the viewer, instead of throwing.
            if (WarpDriveViewer != null)
            {
                return await WarpDriveViewer.EvaluateJavaScriptAsync(js).ConfigureAwait(true);
            }

            return string.Empty;
        }

        public async Task<SecureString> RetrievePasswordAsync(string passwordDomElementId)
        {
            return await _webView2PasswordRetriever.RetrievePasswordAsync(WarpDrivePagePasswordElementId).ConfigureAwait(true);
        }

        public string GetOnBeforeUnloadScript()
        {
            return _webView2PasswordRetriever.GetOnBeforeUnloadScript();
        }

        public SecureString OnCollectUserNamePasswordReturned(string requestId, string encryptedPassword)
        {
            return _webView2PasswordRetriever.OnCollectUserNamePasswordReturned(requestId, encryptedPassword);
        }

        public void SetupJSCallback(Action<string> callback)
        {
            _callbackAction = callback;
            this.WarpDriveViewer.SetupJavaScriptCallback(WarpDriveViewerJavaScriptCallback);
        }

        private void WarpDriveViewerJavaScriptCallback(string msg)
        {
            // The password handler runs before the outer callback and catches its own errors. A
            // malformed message is therefore still forwarded to _callbackAction.
            HandleEncryptedPasswordMessage(msg);
            _callbackAction?.Invoke(msg);
        }

        private void HandleEncryptedPasswordMessage(string msg)
        {
            Log.Debug("Handling javascript returned message in WarpDriveAuthenticationWebView");
            try
            {
                if (string.IsNullOrWhiteSpace(msg))
                {
                    Log.Error("Javascript callback msg is null.");
                    return;
                }

                if (_webView2PasswordRetriever == null)
                {
                    Log.Error("WebView2PasswordRetriever is null.");
                    return;
                }

                var parsedData = JsonConvert.DeserializeObject<JSNativeCallbackParam>(msg);
                // Only messages whose Action equals the retriever's action name carry an encrypted
                // password. Null parse results and other actions are ignored here.
                if (parsedData?.Action == _webView2PasswordRetriever.CallbackMessageActionName)
                {
                    var encryptedPassword = parsedData.Data;
                    _webView2PasswordRetriever.OnEncryptedPasswordReturned(parsedData.RequestId, encryptedPassword);
                }
            }
            catch
            {
                Log.Error("Failed to parse javascript message to JSON object in WarpDriveAuthenticationWebView");
            }
        }

        public async Task<IEnumerable<Cookie>> GetCookies(Uri url)
        {
            return await this.WarpDriveViewer.GetCookies(url).ConfigureAwait(true);
        }

        public void DeleteAllCookies()
        {
            this.WarpDriveViewer.DeleteAllCookies();
        }

        public X509Certificate2 GetUserSelectedCertificate()
        {
            return _selectedCertificate;
        }

        public WorkSpacesClient.Common.Entity.Point GetWindowPosition()
        {
            // Dispatcher.Invoke marshals the window lookup to the UI thread, so this can be called
            // from background threads.
            return Application.Current.Dispatcher.Invoke(() =>
            {
                Window window = Window.GetWindow(this);
                return new WorkSpacesClient.Common.Entity.Point(window.Left, window.Top);
            });
        }

        public WindowZLayerState GetWindowState()
        {
            return Application.Current.Dispatcher.Invoke(() =>
            {
                Window window = Window.GetWindow(this);
                // Minimized takes precedence. Otherwise an active window counts as Foreground and
                // an inactive one as Background.
                return window.WindowState == WindowState.Minimized ? WindowZLayerState.Minimized
                       : (window.IsActive ? WindowZLayerState.Foreground : WindowZLayerState.Background);
            });
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Guards repeated calls, including a finalizer run after an explicit Dispose.
            if (this._disposed)
            {
                return;
            }

            if (disposing)
            {
                try
                {
                    if (WarpDriveViewer != null)
                    {
                        WarpDriveViewer.PreviewKeyDown -= WebView2_PreviewKeyDown;
                        WarpDriveViewer.CertificateSelected -= this.WarpDriveViewer_CertificateSelected;
                        this.WarpDriveViewer.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning("WarpDriveViewer dispose failed.", ex);
                }
                finally
                {
                    if (LegalTextViewer != null)
                    {
                        try
                        {
                            LegalTextViewer.PreviewKeyDown -= WebView2_PreviewKeyDown;
                            LegalTextViewer.Dispose();
                        }
                        catch (Exception ex)
                        {
                            Log.Warning("LegalTextViewer dispose failed.", ex);
                        }
                    }
                }
            }

            // Cleared on both the dispose and finalizer paths, so later calls see null viewers.
            // EvaluateJavaScriptAsync checks for this case.
            WarpDriveViewer = null;
            LegalTextViewer = null;

            this._disposed = true;
        }

        ~WarpDriveAuthenticationWebView()
        {
            this.Dispose(false);
        }

        private void WarpDriveAuthenticationWebView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            this.ViewModel?.SetView(this);
        }

        private void WarpDriveViewer_CertificateSelected(object sender, CertificateSelectedEventArgs e)
        {
            this._selectedCertificate = e?.X509Certificate2;
        }

        private void WebView2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking the event handled stops these keys from reaching the browser. This covers
            // F5, and Ctrl with L, P, plus or minus on either the main or numeric keypad.
            if (e.Key == Key.F5 || // Refresh.
                (CtrlKeyPressed(e) &&
                    (e.Key == Key.L ||
                        e.Key == Key.P || // Print.
                        e.Key == Key.Add || // Zoom in.
                        e.Key == Key.OemPlus || // Zoom in.
                        e.Key == Key.Subtract || // Zoom out.
                        e.Key == Key.OemMinus))) // Zoom out.
            {
                e.Handled = true;
            }
        }

        private static bool CtrlKeyPressed(KeyEventArgs e)
        {
            // Either Ctrl key counts. Other modifiers are not checked, so Ctrl+Shift+P is also
            // blocked.
            return e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl);
        }

        private void WarpDriveViewer_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs args)
        {
            // Overwritten on every start, so only the latest navigation can qualify for script
            // injection.
            _navigationId = args.NavigationId;
            _navigationUri = args.Uri;
            ViewModel?.WebPageNavigating(args.Uri, args);
        }

        private async void WarpDriveViewer_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs args)
        {
            try
            {
                bool isExpectedNavigation = !string.IsNullOrEmpty(_navigationUri) &&
                                            args?.NavigationId == _navigationId &&
                                            string.Equals(_warpDriveUrl?.AbsoluteUri, _navigationUri, StringComparison.OrdinalIgnoreCase);

                // The injection is skipped when the user has an OverrideSSO value under the SSO
                // registry key in HKCU.
                if (isExpectedNavigation &&
                    !RegistryWorker.RegistryValueExists(RegistryRealm.HKCU, "Software\\Amazon Web Services. LLC\\Amazon WorkSpaces\\SSO", "OverrideSSO") &&
                    WarpDriveViewer != null)
                {
                    Log.Debug("Injecting JS to Override SSO");
                    await WarpDriveViewer.EvaluateJavaScriptAsync(OverrideXHROpenJavaScript).ConfigureAwait(true);
                }
            }
            catch (Exception e)
            {
                // Injection failures are only logged at debug level. Because this is an async void
                // handler, the catch keeps exceptions from escaping to the dispatcher.
                Log.Debug("Unable to inject java script to override sso due to {0}", e.Message);
            }
        }

        private void LegalTextViewer_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs args)
        {
            // The banner itself is loaded through NavigateToString, so loads that are empty,
            // about:blank or data: URIs are allowed through rather than cancelled.
            var uri = args?.Uri;

            // navigating to empty or invalid uri
            // ignore such requests
            if (string.IsNullOrEmpty(uri) || uri == "about:blank" || uri.StartsWith("data:", StringComparison.InvariantCulture))
            {
                return;
            }

            // launch the default browser with the url
            this.LaunchUrl(uri);
            // Any other link is cancelled in the banner and handed to the callback as a
            // launchBrowser message instead.
            args.Cancel = true;
        }

        private void LaunchUrl(string uri)
        {
            // Wraps the URI in the same JSON message shape used by page script, so the outer
            // callback treats banner links like a launchBrowser request.
            string json = JavascriptInjector.BuildJsonMsg(JavascriptInjector.JSCallbackAction.launchBrowser.ToString(), uri);
            _callbackAction?.Invoke(json);
        }

        private async void OnRememberMeClicked(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            // ConfigureAwait(false) is harmless here because nothing follows the await on this
            // handler.
            await this.ViewModel.SetRememberMeFromUiAsync(checkBox.IsChecked.Value).ConfigureAwait(false);
        }

        private void LegalTextViewer_NewWindowRequested(object sender, NewWindowRequestedEventArgs e)
        {
            // New-window requests from the banner are redirected to the launchBrowser message, the
            // same path as ordinary link clicks.
            this.LaunchUrl(e.Uri);
        }
    }
}
