/*
 * Drives the WarpDrive web sign-in. BeginUseCase loads the stored registration, fetches the
 * sign-in page and the admin's keep-me-logged-in setting, prepares the web view (proxy, cookies,
 * script callback, branding) and loads the page under a 60-second watch. The view then reports
 * each navigation. Reaching the sign-in address stops the watch and uncloaks the page. A success
 * redirect carrying an auth code starts CompleteAsync once; it gathers the user name, password and
 * smart card certificate from the page and hands them with the code to the authenticate manager.
 * The fields _registration, _pageLoad and _signedIn are shared by these steps.
 */
using Newtonsoft.Json;
using WorkSpacesClient.Common.Constants;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using System.ComponentModel;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.RegistrationService;
using WorkSpacesClient.Common.UseCases.CommonGateways.Authentication;
using WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods;
using WorkSpacesClient.Common.UseCases.DesktopUpdateUseCase;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;
using WorkSpacesClient.Common.UseCases.SettingUseCase;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;
using WorkSpacesClient.Common.UseCases.StartupUseCase;

namespace WorkSpacesClient.Common.UseCases.Authenticate.WarpDriveAuthentication
{
    /// <summary>Signs the user in on the directory's WarpDrive web pages.</summary>
    public class WarpDriveAuthenticationPresenter : PresenterBase<IWarpDriveAuthenticationPresenterOutput>,
        IWarpDriveAuthenticationPresenterInput
    {
        /// <summary>The path of the address the sign-in pages redirect to once the user is signed in; it carries the auth code.</summary>
        public const string SuccessPath = "/authenticate/success";
        /// <summary>
        /// The query parameter read from the success redirect. Its name is matched ignoring case.
        /// </summary>
        private const string AuthCodeParameter = "authCode";
        private const string PasswordElementId = "wdc_password";
        /// <summary>
        /// Returns the user name field's value, or an empty string when the page has no such field.
        /// CompleteAsync strips surrounding double quotes from the result.
        /// </summary>
        private const string UserNameScript = "(function () { var e = document.getElementById('wdc_username'); return e ? e.value : ''; })()";
        /// <summary>
        /// How long the sign-in page may take to load before the time-out error shows.
        /// </summary>
        private static readonly TimeSpan PageLoadTimeout = TimeSpan.FromSeconds(60);

        private readonly IAuthenticateManager _authenticateManager;
        private readonly ISettingsInteractor _settingsInteractor;
        private readonly IAuthenticationGateway _authenticationGateway;
        private readonly IRegistrationGateway _registrationGateway;
        private readonly ISettingPersistenceInteractor _settingPersistenceInteractor;
        private readonly ICobrandingInteractor _cobrandingInteractor;
        private readonly ClientCustomizationCache _customizationCache;
        private readonly IAuthenticateRouter _router;
        private readonly IDesktopUpdateInteractor _desktopUpdateInteractor;
        private readonly IDevice _device;
        private WarpDriveAuthenticationMethod _method;
        private StartUpConfigDto _startUpConfigDto;
        /// <summary>
        /// The stored registration. Its RememberMe decides whether cookies survive the sign-in, and
        /// SetRememberMeFromUiAsync changes it in place.
        /// </summary>
        private RegistrationCodePersistenceEntity _registration;
        /// <summary>
        /// The sign-in page address. Each navigation is compared against it to detect that the page
        /// has loaded.
        /// </summary>
        private Uri _signInUri;
        private CancellationTokenSource _pageLoad;
        /// <summary>
        /// Set on the first success redirect, so CompleteAsync runs at most once per presenter.
        /// </summary>
        private bool _signedIn;

        public WarpDriveAuthenticationPresenter(IAuthenticateManager authenticateManager, ISettingsInteractor settingsInteractor,
            IAuthenticationGateway authenticationGateway, IRegistrationGateway registrationGateway,
            ISettingPersistenceInteractor settingPersistenceInteractor, ICobrandingInteractor cobrandingInteractor,
            ClientCustomizationCache customizationCache, IAuthenticateRouter router, IDevice device,
            IDesktopUpdateInteractor desktopUpdateInteractor)
        {
            _authenticateManager = authenticateManager;
            _settingsInteractor = settingsInteractor;
            _authenticationGateway = authenticationGateway;
            _registrationGateway = registrationGateway;
            _settingPersistenceInteractor = settingPersistenceInteractor;
            _cobrandingInteractor = cobrandingInteractor;
            _customizationCache = customizationCache;
            _router = router;
            _device = device;
            _desktopUpdateInteractor = desktopUpdateInteractor;
        }

        public void Initialise(WarpDriveAuthenticationMethod method, StartUpConfigDto startUpConfigDto = null)
        {
            _method = method;
            _startUpConfigDto = startUpConfigDto;
        }

        public override async Task BeginUseCase()
        {
            try
            {
                LocalizedStrings.LocalizationManager.PropertyChanged += OnLanguageChanged;
                Output.SetClientUpdateBannerVisibility(await _desktopUpdateInteractor.IsUpdateAvailableAsync().ConfigureAwait(true));
                // Kept in a field because the remember-me checks here and in CompleteAsync read
                // it.
                _registration = await _settingPersistenceInteractor.GetCurrentRegistration().ConfigureAwait(true);
                // A registration code given at startup takes priority over the stored one.
                var registrationCode = _startUpConfigDto?.RegistrationCode ?? _registration?.RegistrationCode;
                var page = await _authenticationGateway.GetSignInPageAsync(registrationCode).ConfigureAwait(true);
                if (page == null)
                {
                    Log.Warning("No sign-in page for registration {0}", registrationCode);
                    _authenticateManager.Fail(_method, new ErrorContextDto(ErrorCode.AuthenticationFailed));
                    return;
                }

                var adminEnabled = await _registrationGateway.GetRememberMeAdminSettingAsync(registrationCode).ConfigureAwait(true);
                // The sign-in is kept only if the admin allows it, the stored registration is the
                // one in use, and the user chose it. For example, admin true, matching code and
                // RememberMe false gives false.
                var userEnabled = adminEnabled && _registration?.RegistrationCode == registrationCode && _registration.RememberMe;
                Output.SetProxy(_settingsInteractor.GetProxySettings());
                // Cookies are wiped at initialization unless the kept sign-in applies.
                await Output.InitializeAsync(!userEnabled).ConfigureAwait(true);
                Output.SetupJSCallback(OnJavaScriptMessage);
                Output.SetRememberMeOnUi(adminEnabled, userEnabled);
                var assets = _cobrandingInteractor.GetCachedAssets();
                if (assets != null || _customizationCache.CachedBranding?.DeviceTypeWindows != null)
                {
                    Output.SetCobrandingAssets(assets, _customizationCache.CachedBranding,
                        new Uri(_device.AssetsDirectory.TrimEnd('/', '\\') + "/").AbsoluteUri);
                }
                if (!string.IsNullOrEmpty(page.ConnectionAliasRegion))
                {
                    Output.ShowConnectionAliasRegion(page.ConnectionAliasRegion);
                }

                // The address is parsed before loading so WebPageNavigating can recognise the
                // page. A malformed address throws into the catch below.
                _signInUri = new Uri(page.Url);
                Log.Info("Loading the sign-in page of registration {0}", registrationCode);
                Output.LoadUrl(page.Url);
                // The watch starts only after the load is requested, and it is cancelled when the
                // sign-in page is reached.
                WatchPageLoad();
            }
            catch (Exception ex)
            {
                Log.Error("Unable to show the sign-in page: {0}", ex.Message);
                Output?.AuthFailed(ex.Message);
            }
        }

        public void Retry()
        {
            // This stops the load watch before the router opens a new WarpDrive page with the same
            // method and config.
            _pageLoad?.Cancel();
            _router.NavigateToWarpDrive(_method, _startUpConfigDto);
        }

        public void SelectRegistrationCode()
        {
            _pageLoad?.Cancel();
            _router.NavigateToRegisterUseCase();
        }

        public void NavigateToPageLoadedTimeOutErrorPage()
        {
            _pageLoad?.Cancel();
            // Retry becomes the error page's retry action.
            _authenticateManager.Fail(_method, new ErrorContextDto(ErrorCode.NetworkUnavailable, Retry));
        }

        /// <summary>
        /// Returns true for a success redirect so the view can halt that navigation. It does not
        /// start the sign-in itself; WebPageNavigating does.
        /// </summary>
        public bool ShouldStopNavigating(Uri uri)
        {
            return GetAuthCode(uri) != null;
        }

        public void WebPageNavigating(Uri uri)
        {
            var authCode = GetAuthCode(uri);
            if (authCode != null)
            {
                // Later success redirects are ignored, so the broker receives a single request.
                if (!_signedIn)
                {
                    _signedIn = true;
                    _ = CompleteAsync(authCode);
                }
                return;
            }

            if (_signInUri != null && Uri.Compare(uri, _signInUri, UriComponents.SchemeAndServer | UriComponents.Path,
                    UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0)
            {
                _pageLoad?.Cancel();
                Output?.UncloakPage();
            }
        }

        /// <summary>
        /// Does nothing without a stored registration. Otherwise it changes the in-memory flag
        /// first, so CompleteAsync sees the latest choice even before it is saved with the code and
        /// description.
        /// </summary>
        public async Task SetRememberMeFromUiAsync(bool userEnabled)
        {
            if (_registration == null)
            {
                return;
            }
            Log.Info("Keep me logged in: {0}", userEnabled);
            _registration.RememberMe = userEnabled;
            await _settingPersistenceInteractor.UpdateRegistration(_registration.RegistrationCode, _registration.CustomDescription, userEnabled)
                .ConfigureAwait(true);
        }

        /// <summary>The auth code of the sign-in pages' success redirect; null for any other address.</summary>
        public static string GetAuthCode(Uri uri)
        {
            if (uri == null || !uri.AbsolutePath.EndsWith(SuccessPath, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            // Each pair splits at the first "=" only, so "authCode=a=b" yields "a=b". Pairs
            // without "=" are skipped.
            var parameter = uri.Query.TrimStart('?').Split('&')
                .Select(pair => pair.Split('=', 2))
                .FirstOrDefault(pair => pair.Length == 2 && string.Equals(pair[0], AuthCodeParameter, StringComparison.OrdinalIgnoreCase));
            // A missing or empty value such as "authCode=" gives null, which is the same as no
            // code.
            return string.IsNullOrEmpty(parameter?[1]) ? null : Uri.UnescapeDataString(parameter[1]);
        }

        private async Task CompleteAsync(string authCode)
        {
            // This stops the load watch so the time-out error cannot appear over a finished
            // sign-in.
            _pageLoad?.Cancel();
            Log.Info("Signed in on the WarpDrive pages");
            var request = new BrokerAuthenticateRequestDto { AuthCode = authCode };
            try
            {
                // the cookies go first: the page's scripts below may fail once it has navigated away
                if (_registration?.RememberMe != true)
                {
                    Output.DeleteCookies();
                }
                else
                {
                    Log.Info("Keeping {0} sign-in cookie(s)", Output.Cookies?.Count() ?? 0);
                }
                // Surrounding double quotes are stripped from the script result.
                request.UserName = (await Output.EvaluateJavaScriptAsync(UserNameScript).ConfigureAwait(true))?.Trim('"');
                request.Password = await Output.RetrievePasswordAsync(PasswordElementId).ConfigureAwait(true);
                // The certificate's raw DER bytes, or null when the view finds no certificate.
                request.SmartCardCertificate = Output.RetrieveSmartCardCert()?.RawData;
            }
            catch (Exception ex)
            {
                // A failed read is only logged. The broker request still goes out with the auth
                // code and whatever fields were filled before the failure.
                Log.Warning("Unable to read the signed-in user from the page: {0}", ex.Message);
            }
            await _authenticateManager.ContinueAsync(_method, request).ConfigureAwait(true);
        }

        private void OnJavaScriptMessage(string message)
        {
            // Only a launchBrowser action is acted on, and it opens its Data address through the
            // device. Other actions and messages that parse to nothing are ignored, and unreadable
            // JSON is logged.
            try
            {
                var callback = JsonConvert.DeserializeObject<JSNativeCallbackParam>(message);
                if (callback?.Action == JavascriptInjector.JSCallbackAction.launchBrowser.ToString())
                {
                    _device.LaunchUrl(callback.Data);
                }
            }
            catch (JsonException ex)
            {
                Log.Warning("Unreadable message from the sign-in page: {0}", ex.Message);
            }
        }

        private void WatchPageLoad()
        {
            // This replaces any earlier watch by cancelling its token, so only the newest timer
            // can report a time-out.
            _pageLoad?.Cancel();
            _pageLoad = new CancellationTokenSource();
            // The continuation runs on the thread pool. A cancelled delay shows nothing, and it
            // also shows nothing if Output is null.
            Task.Delay(PageLoadTimeout, _pageLoad.Token).ContinueWith(task =>
            {
                if (!task.IsCanceled)
                {
                    Log.Warning("The sign-in page did not load within {0}", PageLoadTimeout);
                    Output?.ShowTimeOutError();
                }
            }, TaskScheduler.Default);
        }

        private void OnLanguageChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the current locale is passed to the page.
            if (e.PropertyName == nameof(LocalizationManager.CurrentLocale))
            {
                Output?.LanguageChanged(sender, e);
            }
        }

        public override void Dispose()
        {
            // This unsubscribes from the static localization event and stops the load watch before
            // the base cleanup.
            LocalizedStrings.LocalizationManager.PropertyChanged -= OnLanguageChanged;
            _pageLoad?.Cancel();
            base.Dispose();
        }
    }
}
