/*
 * Backs the web sign-in screen: it holds bindable state (loading flag, error page, branding,
 * localized labels, update banner) and passes presenter requests on to the attached web view for
 * scripts, cookies, passwords, certificates and remember-me. The presenter drives the screen
 * through output methods such as UncloakPage, AuthFailed and SetCobrandingAssets. The view reports
 * each navigation through WebPageNavigating, which may cancel it and refresh the cookie snapshot.
 * SetView and SetProxy have to come before InitializeAsync, because the view is initialized with
 * the proxy settings stored at that moment. LoadUrl stores the login URI that later cookie reads
 * use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.Services.Metrics;
using WorkSpacesClient.Common.UseCases;
using WorkSpacesClient.Common.UseCases.Authenticate.WarpDriveAuthentication;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.UI;
using Microsoft.Web.WebView2.Core;
using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;
using WorkSpacesClient.Common.Helpers;
using WorkSpacesClient.Common.Utils;

namespace WorkSpacesClient.Windows.UseCases.Authenticate.WarpDriveAuthentication
{
    public partial class WarpDriveAuthenticationWebViewModel : WindowsViewModelBase<IWarpDriveAuthenticationPresenterInput>,
        IWarpDriveAuthenticationPresenterOutput
    {
        /// <summary>
        /// Supplies the assets directory for logo and icon paths, the app-data folder for view
        /// initialization and the product version for the banner label.
        /// </summary>
        private readonly IDevice _device;

        /// <summary>
        /// Set by SetView and disposed and cleared by OnDispose; while null, the null-checked
        /// forwards return empty string, null or do nothing, but GetOnBeforeUnloadScript,
        /// OnCollectUserNamePasswordReturned, DeleteCookies and RetrieveSmartCardCert require it.
        /// </summary>
        private IWarpDriveAuthenticationWebView _view;
        
        /// <summary>
        /// Snapshot of the view's cookies for _loginUri, replaced only when a navigation is
        /// cancelled; null until the first refresh completes.
        /// </summary>
        private System.Collections.Generic.IEnumerable<System.Net.Cookie> _cookies;
        private ProxySettings _proxySettings;

        /// <summary>
        /// Set by LoadUrl and used as the cookie scope in RefreshCookies, so cookies read before
        /// LoadUrl are read for a null URI.
        /// </summary>
        private Uri _loginUri;

        private bool _loadingWarpDrive;
        private bool _warpDriveVisible;
        /// <summary>
        /// Set to true only by ShowConnectionAliasRegion; SetLocalizedStrings reads it to decide
        /// whether to rebuild the region text.
        /// </summary>
        private bool _isConnectionAlias;

        private string _legalBannerDescription;
        private string _topLogoPath;
        private string _rememberMeText;
        private string _primaryLabel;
        private string _secondaryLabel;
        private string _releaseNotesButtonText;
        private string _changeRegistrationCodeText;
        private string _connectionAliasRegionText;
        /// <summary>
        /// Kept so a language change can re-format the region text with the new resource string.
        /// </summary>
        private string _connectionAliasRegionName;
        private bool _showErrorPage;
        private string _errorMessage;
        private string _default_logo_path;
        private string _info_icon_path;
        /// <summary>
        /// Records whether the 60-unit banner height has been added to the main window, so the
        /// height is added at most once and taken back only after it was added.
        /// </summary>
        private bool _hasAdjustedWindowHeight;
        private bool _isClientUpdateBannerVisible;

        /// <summary>
        /// File in the device assets directory, used when Windows co-branding gives no logo URL.
        /// </summary>
        private const string DEFAULT_LOGO_NAME = "workspaces-branded-logo-desktop@1x.png";

        /// <summary>
        /// Legal text used when Windows co-branding has no en_US login message; it is passed as not
        /// co-branded.
        /// </summary>
        private const string DEFAULT_MESSAGE =
            "Access your desktop anywhere, anytime, from any device";
        private const string INFO_NAME = "Info.png";
        // Windows-specific Release notes page link
        private const string WINDOWS_RELNOTES_LINK = "https://docs.bellatia.amazon.com/workspaces/latest/userguide/amazon-workspaces-windows-client.html#windows-release-notes";
        
        /// <summary>
        /// Starts in the loading state with the page marked visible and the error page and update
        /// banner hidden. Commands and localized strings are ready before any binding reads them.
        /// </summary>
        public WarpDriveAuthenticationWebViewModel(IDevice device)
        {
            _device = device;

            _loadingWarpDrive = true;
            _isClientUpdateBannerVisible = false;
            _warpDriveVisible = true;
            _showErrorPage = false;
            _hasAdjustedWindowHeight = false;

            _default_logo_path = Path.Combine(_device.AssetsDirectory, DEFAULT_LOGO_NAME);
            // The info icon lives in the "icon" subfolder of the assets directory, while the
            // default logo sits at its root.
            _info_icon_path = Path.Combine(_device.AssetsDirectory, "icon", INFO_NAME);

            InitializeCommands();
            SetLocalizedStrings();
        }
        public ICommand RetryCommand { get; private set; }
        public ICommand SelectRegistrationCodeCommand { get; private set; }
        public ICommand DismissBannerCommand { get; private set; }
        /// <summary>
        /// Every read of this static property builds a new RelayCommand. A failure to launch the
        /// link is logged and not rethrown, so the UI command never throws.
        /// </summary>
        public static ICommand OpenReleaseNotesCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // Only open the link if we're on Windows
                        if (!OperatingSystem.IsWindows())
                        {
                            return;
                        }
                        
                        // Use Process.Start with the full URL for Windows
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = WINDOWS_RELNOTES_LINK,
                            UseShellExecute = true
                        });
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Unable to open release notes link due to: {0}", ex.Message);
                    }
                });
            }
        }
        public bool LoadingWarpDrive 
        { 
            get => _loadingWarpDrive; 
            set => SetProperty(ref _loadingWarpDrive, value); 
        }

        public bool WarpDriveVisible
        {
            get => _warpDriveVisible;
            set => SetProperty(ref _warpDriveVisible, value);
        }

        public bool IsConnectionAlias
        {
            get => _isConnectionAlias;
            set => SetProperty(ref _isConnectionAlias, value);
        }

        public string TopLogoPath
        {
            get => _topLogoPath;
            set => SetProperty(ref _topLogoPath, value);
        }

        public string InfoIconPath
        {
            get => _info_icon_path;
            set => SetProperty(ref _info_icon_path, value);
        }

        public string LegalBannerDescription
        {
            get => _legalBannerDescription;
            set => SetProperty(ref _legalBannerDescription, value);
        }

        public string RememberMeText
        {
            get => _rememberMeText;
            set => SetProperty(ref _rememberMeText, value);
        }

        public string PrimaryLabel
        {
            get => _primaryLabel;
            set => SetProperty(ref _primaryLabel, value);
        }

        public string SecondaryLabel
        {
            get => _secondaryLabel;
            set => SetProperty(ref _secondaryLabel, value);
        }

        public string ReleaseNotesButtonText
        {
            get =>  _releaseNotesButtonText;
            set => SetProperty(ref _releaseNotesButtonText, value);
        }

        public string ChangeRegistrationCodeText
        {
            get => _changeRegistrationCodeText;
            set => SetProperty(ref _changeRegistrationCodeText, value);
        }

        public string ConnectionAliasRegionText
        {
            get => _connectionAliasRegionText;
            set => SetProperty(ref _connectionAliasRegionText, value);
        }

        public bool ShowErrorPage
        {
            get => _showErrorPage;
            set => SetProperty(ref _showErrorPage, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public bool IsClientUpdateBannerVisible
        {
            get => _isClientUpdateBannerVisible;
            set => SetProperty(ref _isClientUpdateBannerVisible, value);
        }

        /// <summary>
        /// Null when no view is attached.
        /// </summary>
        public string JSNativeCallFunction => _view?.JsNativeCallFunction;

        public IEnumerable<Cookie> Cookies => _cookies;

        /// <summary>
        /// Does nothing when no view is attached. The proxy settings stored by SetProxy and the
        /// device's app-data folder go to the view, and ConfigureAwait(true) resumes on the calling
        /// (UI) context.
        /// </summary>
        public async Task InitializeAsync(bool deleteAllCookiesWhenInitialize)
        {
            if (_view != null)
            {
                await _view.InitializeAsync(_proxySettings, _device?.AppDataFolder, deleteAllCookiesWhenInitialize).ConfigureAwait(true);
            }
        }

        public void LoadUrl(string loginUrl)
        {
            // A malformed URL throws here, before anything is dispatched.
            _loginUri = new Uri(loginUrl);

            // Dispatcher.Invoke runs the async lambda on the UI thread but returns once BeginPage
            // first yields, so LoadUrl does not wait for BeginPage to finish.
            Application.Current.Dispatcher.Invoke(async () =>
            {
                await BeginPage().ConfigureAwait(true);
            });
        }

        public async Task<string> EvaluateJavaScriptAsync(string js)
        {
            // Returns an empty string for an empty script or when no view is attached.
            if (!string.IsNullOrEmpty(js) && _view != null)
            {
                return await _view.EvaluateJavaScriptAsync(js).ConfigureAwait(true);
            }
            return string.Empty;
        }

        public async Task<SecureString> RetrievePasswordAsync(string passwordDomElementId)
        {
            // Returns null for an empty element id or when no view is attached.
            if (!string.IsNullOrEmpty(passwordDomElementId) && _view != null)
            {
                return await _view.RetrievePasswordAsync(passwordDomElementId).ConfigureAwait(true);
            }
            return null;
        }

        public string GetOnBeforeUnloadScript()
        {
            return _view.GetOnBeforeUnloadScript();
        }

        public SecureString OnCollectUserNamePasswordReturned(string requestId, string encryptedPassword)
        {
            Log.Debug("OnCollectUserNamePasswordReturned (requestId: " + requestId + ") called.");
            // The request id and ciphertext go unchanged to the view, which decrypts them only if
            // the id matches its pending unload request.
            return _view.OnCollectUserNamePasswordReturned(requestId, encryptedPassword);
        }

        public async Task<string> RetrievePageContentAsync()
        {
            // Returns the page HTML, or an empty string when no view is attached.
            return _view != null ? await _view.GetBrowserHtml().ConfigureAwait(true) : string.Empty;
        }

        public void SetupJSCallback(Action<string> callback)
        {
            _view?.SetupJSCallback(callback);
        }

        // ==== IWarpDriveAuthenticationPresenterOutput ====
        public void UncloakPage()
        {
            // Called once the page is ready: the browser content is shown and the loading
            // indicator is cleared.
            WarpDriveVisible = true;
            LoadingWarpDrive = false;
        }

        public void AuthFailed(string errorMessage)
        {
            // Switches to the error page with the given message and stops the loading indicator,
            // so the Retry command becomes the way back.
            ShowErrorPage = true;
            LoadingWarpDrive = false;
            ErrorMessage = errorMessage;
        }

        public void SetRememberMeOnUi(bool adminEnabled, bool userEnabled)
        {
            _view?.SetRememberMeOnUi(adminEnabled, userEnabled);
        }

        public void SetCobrandingAssets(
            PlatformWsAssetsDto platformWsAssets, ClientBrandingDto cobrandingDto, string assetsDirectoryUrl)
        {
            // Windows device-type branding takes priority. In that case the PcaV2 metric is
            // emitted, its logo URL or the default logo is used, and its en_US login message is
            // shown as co-branded legal text, or the default message as plain text.
            if (cobrandingDto?.DeviceTypeWindows != null)
            {
                Metric.Emit(Operation.GetCobrandingAssets, MetricName.PcaV2, 1);

                TopLogoPath = !string.IsNullOrEmpty(cobrandingDto.DeviceTypeWindows.LogoUrl)
                    ? cobrandingDto.DeviceTypeWindows.LogoUrl
                    : _default_logo_path;

                string loginMessage = null;
                // The lookup runs only when the message dictionary exists, and only the en_US key
                // is consulted. If either is missing, loginMessage stays null and the default
                // message is used.
                cobrandingDto.DeviceTypeWindows.LoginMessage?.TryGetValue("en_US", out loginMessage);

                if (!string.IsNullOrEmpty(loginMessage))
                {
                    _view?.SetLegalText(loginMessage, true, assetsDirectoryUrl);
                }
                else
                {
                    _view?.SetLegalText(DEFAULT_MESSAGE, false, assetsDirectoryUrl);
                }

            }
            else
            {
                // In the fallback path the PcaV1 metric is emitted only for co-branded assets.
                // With null platform assets, the logo path and legal text become null and the text
                // is passed as not co-branded.
                if (platformWsAssets?.IsCoBranded == true)
                {
                    Metric.Emit(Operation.GetCobrandingAssets, MetricName.PcaV1, 1);
                }
                TopLogoPath = platformWsAssets?.WorkSpaceBrandedUrlFullPath;
                _view?.SetLegalText(platformWsAssets?.BannerDescription,
                    platformWsAssets?.IsCoBranded == true,
                    assetsDirectoryUrl);
            }
        }

        public void ShowTimeOutError()
        {
            // Runs synchronously on the UI thread, so the caller waits until navigation to the
            // timeout page has been requested. Does nothing without a presenter.
            Application.Current.Dispatcher.Invoke(
                () =>
                {
                    Presenter?.NavigateToPageLoadedTimeOutErrorPage();
                }
            );
        }

        public void LanguageChanged(object sender, EventArgs args)
        {
            // Event handler that re-applies every localized label for the new language.
            SetLocalizedStrings();
        }

        public void DeleteCookies()
        {
            _view.DeleteAllCookies();
        }

        public X509Certificate2 RetrieveSmartCardCert()
        {
            return _view.GetUserSelectedCertificate();
        }

        public void SetProxy(ProxySettings proxySettings)
        {
            // Only stored; it takes effect on the next InitializeAsync.
            _proxySettings = proxySettings;
        }

        public void ShowConnectionAliasRegion(string regionName)
        {
            IsConnectionAlias = true;
            // Stored so SetLocalizedStrings can rebuild the region text after a language change.
            _connectionAliasRegionName = regionName;

            ConnectionAliasRegionText =
                string.Format(LocalizedStrings.MRR_ONE_WAY_DATA_SYNC, regionName);
        }

        public void SetClientUpdateBannerVisibility(bool isClientUpdateBannerVisible)
        {
            IsClientUpdateBannerVisible = isClientUpdateBannerVisible;
            // Keeps the binding and the window height in step; DismissBannerCommand calls this
            // with false.
            AdjustMainWindowHeight(isClientUpdateBannerVisible);
        }

        // ==== Private Methods ====

        private async Task RefreshCookies()
        {
            // Replaces the cookie snapshot with the view's cookies for the login URI; does nothing
            // when no view is attached.
            if (_view != null)
            {
                _cookies = await _view.GetCookies(_loginUri).ConfigureAwait(true);
            }
        }
        
        private void InitializeCommands()
        {
            RetryCommand = new RelayCommand(Retry);
            // Treat like a button that closes the banner
            SelectRegistrationCodeCommand = new RelayCommand(SelectRegistrationCode);
            // Dismissing hides the banner and gives back the extra window height through
            // SetClientUpdateBannerVisibility.
            DismissBannerCommand = new RelayCommand(() => { SetClientUpdateBannerVisibility(false); });
        }
        
        private void SetLocalizedStrings()
        {
            RememberMeText = LocalizedStrings.KEEP_ME_LOGGED_IN;
            ChangeRegistrationCodeText = LocalizedStrings.CHANGE_REGISTRATION_CODE;
            // Region text is rebuilt only for a connection alias and is cleared otherwise.
            ConnectionAliasRegionText = IsConnectionAlias
                ? string.Format(LocalizedStrings.MRR_ONE_WAY_DATA_SYNC, _connectionAliasRegionName)
                : string.Empty;
            // The primary banner label depends on the running product version.
            PrimaryLabel = LocalizationHelper.GetUpdateBannerPrimaryLabel(_device.ProductVersion);
            SecondaryLabel = LocalizationHelper.GetUpdateBannerSecondaryLabel();
            ReleaseNotesButtonText = LocalizationHelper.GetUpdateBannerReleaseNotesButtonText();
        }
        
        private void Retry()
        {
            Presenter?.Retry();
        }

        private void SelectRegistrationCode()
        {
            // Requires a presenter. It also gives back any banner height without changing
            // IsClientUpdateBannerVisible.
            Presenter.SelectRegistrationCode();
            AdjustMainWindowHeight(false);
        }

        /// <summary>
        /// Example: with the height at 600, a visible call makes it 660 and sets the flag, a second
        /// visible call changes nothing, and a hidden call restores 600. Without a main window
        /// nothing happens, and any exception is logged rather than thrown.
        /// </summary>
        private void AdjustMainWindowHeight(bool isBannerVisible)
        {
            try
            {
                var mainWindow = Application.Current?.MainWindow;
                if (mainWindow == null)
                {
                    return;
                }

                // Only adjust if state is changing, in order to avoid increased/decreased height multiple times.
                if (isBannerVisible && !_hasAdjustedWindowHeight)
                {
                    mainWindow.Height += 60;
                    _hasAdjustedWindowHeight = true;
                }
                else if (!isBannerVisible && _hasAdjustedWindowHeight)
                {
                    mainWindow.Height -= 60;
                    _hasAdjustedWindowHeight = false;
                }
            }
            catch (Exception e)
            {
                Log.Error("Unable to adjust window height due to: {0}", e.Message);
            }
        }
        
        public void SetView(WarpDriveAuthenticationWebView view)
        {
            _view = view;
        }
        
        /// <summary>
        /// The base class is disposed first, then the view is disposed and cleared, so later
        /// null-checked forwards become no-ops.
        /// </summary>
        public override void OnDispose()
        {
            base.OnDispose();
            if (_view != null)
            {
                _view.Dispose();
                _view = null;
            }
        }

        public void WebPageNavigating(
            string url,
            CoreWebView2NavigationStartingEventArgs args)
        {
            // A malformed URL throws here before the presenter is consulted.
            var newUri = new Uri(url);
            // Navigation is cancelled only when a presenter exists and asks to stop at this URI.
            args.Cancel = Presenter != null
                      && Presenter.ShouldStopNavigating(newUri);
            if (args.Cancel)
            {
                // The cookie refresh is started but not awaited, so Cookies may still hold the
                // older snapshot when the presenter is notified next.
                _ = RefreshCookies();
            }
            // The presenter hears about every navigation, cancelled or not, after the cancel
            // decision has been written to args.
            Presenter?.WebPageNavigating(newUri);
        }

        public async Task SetRememberMeFromUiAsync(bool userEnabled)
        {
            // Requires a presenter. ConfigureAwait(false) means the continuation does not return
            // to the UI thread.
            await Presenter.SetRememberMeFromUiAsync(userEnabled).ConfigureAwait(false);
        }
    }
}
