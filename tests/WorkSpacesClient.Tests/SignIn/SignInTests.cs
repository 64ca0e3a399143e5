/*
 * Exercises sign-in through SignInHarness: where BeginPreSession routes for a registration, the
 * WarpDrive web page presenter, the manager running authentication methods in order, reconnect and
 * reauthenticate from a cached session, and the smart card PIN step. Each test builds its own
 * harness, disposed by using, and drives presenters directly rather than through a UI. Results are
 * read from the navigation calls that harness.Router records in order and from the session left in
 * harness.Sessions. SignInOnThePage plays a whole page sign-in, so later tests can start from a
 * signed-in session.
 */
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.UseCases.Authenticate.DeviceAuthentication;
using WorkSpacesClient.Common.UseCases.Authenticate.Reauthenticate;
using WorkSpacesClient.Common.UseCases.Authenticate.Reconnect;
using WorkSpacesClient.Common.UseCases.Authenticate.WarpDriveAuthentication;
using WorkSpacesClient.Common.UseCases.CommonGateways;
using WorkSpacesClient.Common.UseCases.CommonGateways.Authentication;
using WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods;
using WorkSpacesClient.Common.UseCases.SmartCardPinUseCase;
using WorkSpacesClient.Common.UseCases.StartupUseCase;
using WorkSpacesClient.Common.Utils;
using Xunit;

namespace WorkSpacesClient.Tests.SignIn
{
    public class SignInTests
    {
        /// <summary>
        /// By the assertions below, registering DeviceCode gives a directory whose methods are
        /// WarpDrive then Device, while WarpDriveCode leads to a password sign-in with saved
        /// branding.
        /// </summary>
        private const string WarpDriveCode = "WSpdx+ABC123";
        private const string DeviceCode = "WSpdx+DEV321";

        [Fact]
        public async Task BeginPreSession_CurrentRegistration_StartsItsDirectoryMethodsInOrder()
        {
            using var harness = new SignInHarness();
            await harness.Register(DeviceCode);

            // BeginPreSession returns the use case and BeginUseCase runs it; with a current
            // registration it routes once to Authenticate, passing the registered code and that
            // directory's methods in order.
            await harness.BeginPreSession().BeginUseCase();

            Assert.Equal(new[] { "Authenticate" }, harness.Router.Calls);
            Assert.Equal(DeviceCode, harness.Router.Config.RegistrationCode);
            Assert.Collection(harness.Router.Methods, m => Assert.IsType<WarpDriveAuthenticationMethod>(m), m => Assert.IsType<DeviceAuthenticationMethod>(m));
        }

        [Fact]
        public async Task BeginPreSession_SavedRegistrationAfterARestart_RestoresItsBranding()
        {
            using var harness = new SignInHarness();
            await harness.Register(WarpDriveCode);

            // After WarpDriveCode, only the branding cache is filled; after the second
            // registration the branding cache is cleared and only the cobranding assets are set,
            // so each pre-session restores the cache matching the current registration and empties
            // the other.
            await harness.BeginPreSession().BeginUseCase();

            Assert.Equal("it-help@example.com", harness.Branding.CachedBranding?.DeviceTypeWindows.SupportEmail);
            Assert.Null(harness.Cobranding.GetCachedAssets());

            await harness.Register("WSdub+ZXC789");
            await harness.BeginPreSession().BeginUseCase();
            Assert.Null(harness.Branding.CachedBranding);
            Assert.Equal("https://help.example-wsp.example/", harness.Cobranding.GetCachedAssets()?.SupportLinkUrl);
        }

        [Fact]
        public async Task BeginPreSession_UnknownOrNoRegistration_GoesToRegistration()
        {
            using var harness = new SignInHarness();
            // The first run has no registration at all; the second supplies a code through
            // StartUpConfigDto that was never registered, and both must route to Register.
            await harness.BeginPreSession().BeginUseCase();
            var unknown = harness.BeginPreSession();
            unknown.StartUpConfigDto = new StartUpConfigDto { RegistrationCode = "WSpdx+NOPE00" };
            await unknown.BeginUseCase();

            Assert.Equal(new[] { "Register", "Register" }, harness.Router.Calls);
        }

        /// <summary>Signs in on the WarpDrive page; the page hands over the smart card's certificate the user picked, if any.</summary>
        private static async Task<(Recorder Page, Uri SignInPage)> SignInOnThePage(SignInHarness harness, string code, string directory, string user,
            object smartCardCertificate = null)
        {
            // The manager is given a one-method list, so finishing the page step completes the
            // sign-in, which is why the caller expects "WarpDrive" then "Complete".
            var method = new WarpDriveAuthenticationMethod();
            var config = new StartUpConfigDto { RegistrationCode = code };
            harness.Manager.ProceedTo(new[] { method }, config);
            var presenter = harness.WarpDrive();
            var (output, page) = Recorder.Create<IWarpDriveAuthenticationPresenterOutput>();
            // The recorded page answers the presenter's queries: the JavaScript read returns the
            // user name wrapped in double quotes as a JSON string, the password read returns the
            // fixed password, and the smart card query returns the given certificate or null; any
            // other call returns null.
            page.Answer = (name, _) => name switch
            {
                "EvaluateJavaScriptAsync" => Task.FromResult("\"" + user + "\""),
                "RetrievePasswordAsync" => Task.FromResult(StringUtils.ToSecureString("Passw0rd!")),
                "RetrieveSmartCardCert" => smartCardCertificate,
                _ => null,
            };
            presenter.SetInput(output);
            presenter.Initialise(method, config);

            await presenter.BeginUseCase();
            // The address of the last LoadUrl call is the sign-in page, and the success URL is
            // resolved relative to it, so "authenticate/success" replaces the page's last path
            // segment.
            var signInPage = new Uri((string)page.Last("LoadUrl")[0]);
            presenter.WebPageNavigating(signInPage);
            // The auth code is escaped so characters such as '=' survive in the query; GetAuthCode
            // unescapes them, as its "QUJD%3D" case shows.
            var success = new Uri(signInPage, "authenticate/success?authCode=" +
                Uri.EscapeDataString(SignInHarness.PageAuthCode(directory, user, "Passw0rd!")));
            // The presenter must claim the success redirect through ShouldStopNavigating before
            // the same address is passed to WebPageNavigating.
            Assert.True(presenter.ShouldStopNavigating(success));
            presenter.WebPageNavigating(success);
            // WebPageNavigating is not awaited, so the helper waits on the harness before callers
            // inspect the session.
            await harness.SignInCompleted();
            return (page, signInPage);
        }

        [Fact]
        public async Task WarpDrive_PageRedirectsToSuccess_SignsInAndKeepsTheSession()
        {
            using var harness = new SignInHarness();
            await harness.Register(WarpDriveCode, rememberMe: true);

            var (page, signInPage) = await SignInOnThePage(harness, WarpDriveCode, "d-9267000001", "alice");

            // The sign-in page is loaded from a real file on disk, not a remote address.
            Assert.True(File.Exists(signInPage.LocalPath));
            // With remember-me saved as on, the page is initialised with false and its cookies are
            // kept, while SetRememberMeOnUi receives true twice.
            Assert.Equal(new object[] { false }, page.Last("InitializeAsync"));
            Assert.Equal(new object[] { true, true }, page.Last("SetRememberMeOnUi"));
            Assert.Contains(page.Calls, call => call.Name == "UncloakPage");
            Assert.DoesNotContain(page.Calls, call => call.Name == "DeleteCookies");
            Assert.Equal(new[] { "WarpDrive", "Complete" }, harness.Router.Calls);
            var session = harness.Sessions.CurrentSession;
            Assert.Equal("alice", session.CachedUsername);
            Assert.Equal("Passw0rd!", StringUtils.FromSecureString(session.CachedPassword));
            Assert.Equal(WarpDriveCode, session.RegistrationCode.Code);
            // The region name is taken from the registration code, here the lower-cased part
            // before the '+'.
            Assert.Equal("wspdx", session.RegistrationCode.Region.Name);
            Assert.Equal(LoginType.Password, session.LoginType);
            Assert.False(string.IsNullOrEmpty(session.CachedAuthCode));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task WarpDrive_ConnectionAliasAndRememberMeOff_ShowsRegionAndDropsCookies(bool pageNavigatedAway)
        {
            using var harness = new SignInHarness();
            await harness.Register(DeviceCode);
            // When pageNavigatedAway is true, the JavaScript user-name read faults; the test
            // expects the same region, initialise and cookie outcome either way, so that failure
            // must not stop the presenter.
            var (output, page) = Recorder.Create<IWarpDriveAuthenticationPresenterOutput>((name, _) => pageNavigatedAway && name == "EvaluateJavaScriptAsync"
                ? Task.FromException<string>(new InvalidOperationException("the page navigated away")) : null);
            var presenter = harness.WarpDrive();
            presenter.SetInput(output);
            // Initialise is called with the method only and no start-up config, so the presenter
            // has to work from the current registration.
            presenter.Initialise(new WarpDriveAuthenticationMethod());

            await presenter.BeginUseCase();
            presenter.WebPageNavigating(new Uri(new Uri((string)page.Last("LoadUrl")[0]), "authenticate/success?authCode=x"));
            // Turning remember-me on from the UI must be written back to the saved registration,
            // which the last assertion reads.
            await presenter.SetRememberMeFromUiAsync(true);

            // Remember-me starts off for this registration, so the page is initialised with true
            // and its cookies are deleted.
            Assert.Equal(new object[] { "wsiad" }, page.Last("ShowConnectionAliasRegion"));
            Assert.Equal(new object[] { true }, page.Last("InitializeAsync"));
            Assert.Contains(page.Calls, call => call.Name == "DeleteCookies");
            Assert.True(harness.Settings.GetCurrentRegistration().Result.RememberMe);
        }

        /// <summary>
        /// Cases: an escaped code is unescaped, the parameter name matches regardless of case, a
        /// missing or empty value gives null, and any path other than authenticate/success gives
        /// null even when authCode is present.
        /// </summary>
        [Theory]
        [InlineData("file:///c:/app/SignIn/authenticate/success?authCode=QUJD%3D", "QUJD=")]
        [InlineData("https://d-1.awsapps.com/authenticate/success?state=1&AUTHCODE=xyz", "xyz")]
        [InlineData("https://d-1.awsapps.com/authenticate/success?state=1", null)]
        [InlineData("https://d-1.awsapps.com/authenticate/success?authCode=", null)]
        [InlineData("https://d-1.awsapps.com/login?authCode=xyz", null)]
        public void WarpDrive_SuccessRedirect_IsRecognisedByPathAndAuthCode(string address, string authCode)
        {
            Assert.Equal(authCode, WarpDriveAuthenticationPresenter.GetAuthCode(new Uri(address)));
        }

        [Fact]
        public async Task Manager_WarpDriveThenDevice_RunsInOrderAndSignsInWithTheTrustedCertificate()
        {
            using var harness = new SignInHarness();
            harness.DeviceCertificates.Add(SignInHarness.Certificate("CN=Example Device CA"));
            var warpDrive = new WarpDriveAuthenticationMethod();
            var device = new DeviceAuthenticationMethod();
            // ProceedTo routes to the first method's page, recorded as "WarpDrive"; ContinueAsync
            // then passes WarpDrive's result on to the Device step.
            harness.Manager.ProceedTo(new BaseAuthenticationMethod[] { warpDrive, device }, new StartUpConfigDto { RegistrationCode = DeviceCode });
            await harness.Manager.ContinueAsync(warpDrive, new BrokerAuthenticateRequestDto
            {
                AuthCode = SignInHarness.PageAuthCode("d-9267000004", "dave", "Passw0rd!"),
            });
            // The device step checks the certificate issued by the CA added above together with
            // the WarpDrive auth code, then completes with the page's user.
            var presenter = new DeviceAuthenticationPresenter(harness.Manager, harness.CertStore);
            presenter.Initialise(device, null);

            await presenter.BeginUseCase();

            Assert.Equal(new[] { "WarpDrive", "Device", "Complete" }, harness.Router.Calls);
            Assert.Equal("dave", harness.Sessions.CurrentSession.CachedUsername);
        }

        /// <summary>
        /// An untrusted issuer, a wrong password inside the WarpDrive auth code, or no device
        /// certificate at all each end the sign-in with AuthenticationFailed and no session.
        /// </summary>
        [Theory]
        [InlineData("CN=Other CA", "Passw0rd!")]
        [InlineData("CN=Example Device CA", "wrong")]
        [InlineData(null, "Passw0rd!")]
        public async Task Manager_UntrustedDeviceOrWrongPassword_GoesToErrorPage(string issuer, string password)
        {
            using var harness = new SignInHarness();
            if (issuer != null)
            {
                harness.DeviceCertificates.Add(SignInHarness.Certificate(issuer));
            }
            var device = new DeviceAuthenticationMethod();
            // The WarpDrive method already holds credentials, and the recorded calls start at
            // "Device", so ProceedTo passes over a method whose credentials are set.
            harness.Manager.ProceedTo(new BaseAuthenticationMethod[] { new WarpDriveAuthenticationMethod
            {
                Credentials = new WarpdriveSuccessAuthCredentials { AuthCode = SignInHarness.PageAuthCode("d-9267000004", "dave", password) },
            }, device }, new StartUpConfigDto { RegistrationCode = DeviceCode });
            var presenter = new DeviceAuthenticationPresenter(harness.Manager, harness.CertStore);
            presenter.Initialise(device, null);

            await presenter.BeginUseCase();

            Assert.Equal(new[] { "Device", "Error" }, harness.Router.Calls);
            Assert.Equal(ErrorCode.AuthenticationFailed, harness.Router.Error.ErrorCode);
            Assert.Null(harness.Sessions.CurrentSession);
        }

        [Fact]
        public void Manager_NoMethods_GoesToErrorPage()
        {
            using var harness = new SignInHarness();
            // With an empty list, ProceedTo routes to the error page straight away, with no await
            // needed.
            harness.Manager.ProceedTo(Array.Empty<BaseAuthenticationMethod>(), new StartUpConfigDto { RegistrationCode = WarpDriveCode });
            Assert.Equal(new[] { "Error" }, harness.Router.Calls);
        }

        [Fact]
        public async Task Manager_WarpDriveOutsideASignIn_HandsItsCredentialsToBeginPreSession()
        {
            using var harness = new SignInHarness();
            // ContinueAsync with no sign-in under way routes to BeginPreSession and hands it the
            // WarpDrive credentials.
            await harness.Manager.ContinueAsync(new WarpDriveAuthenticationMethod(), new BrokerAuthenticateRequestDto { AuthCode = "code" });

            Assert.Equal(new[] { "BeginPreSession" }, harness.Router.Calls);
            Assert.Equal("code", harness.Router.WarpDriveCredentials.AuthCode);
        }

        [Fact]
        public async Task Reconnect_CachedAuthCodeOnADeviceCheckedDirectory_SignsInAgainWithoutPages()
        {
            using var harness = new SignInHarness();
            harness.DeviceCertificates.Add(SignInHarness.Certificate("CN=Example Device CA"));
            var device = new DeviceAuthenticationMethod();
            harness.Manager.ProceedTo(new BaseAuthenticationMethod[] { new WarpDriveAuthenticationMethod { Credentials = new WarpdriveSuccessAuthCredentials
            {
                AuthCode = SignInHarness.PageAuthCode("d-9267000004", "dave", "Passw0rd!"),
            } }, device }, new StartUpConfigDto { RegistrationCode = DeviceCode });
            var devicePage = new DeviceAuthenticationPresenter(harness.Manager, harness.CertStore);
            devicePage.Initialise(device, null);
            await devicePage.BeginUseCase();
            // The first auth code is kept to prove that reconnecting stores a newly issued one.
            var firstCode = harness.Sessions.CurrentSession.CachedAuthCode;

            // With a cached auth code, BeginReauthenticate routes to Reconnect, and the reconnect
            // presenter signs in again without showing a page.
            harness.Manager.BeginReauthenticate();
            var presenter = new ReconnectPresenter(harness.Manager, harness.Sessions);
            presenter.Initialise(new ReconnectAuthenticationMethod());
            await presenter.BeginUseCase();

            Assert.Equal(new[] { "Device", "Complete", "Reconnect", "Complete" }, harness.Router.Calls);
            Assert.Equal("dave", harness.Sessions.CurrentSession.CachedUsername);
            Assert.NotEqual(firstCode, harness.Sessions.CurrentSession.CachedAuthCode);
        }

        [Fact]
        public async Task Reconnect_RefusedAuthCode_FallsBackToAFullSignIn()
        {
            using var harness = new SignInHarness();
            harness.Sessions.CurrentSession = new Session
            {
                RegistrationCode = new RegistrationCode { Code = WarpDriveCode }, CachedUsername = "alice", CachedAuthCode = "expired",
            };
            harness.Manager.BeginReauthenticate();
            var presenter = new ReconnectPresenter(harness.Manager, harness.Sessions);
            presenter.Initialise(new ReconnectAuthenticationMethod());

            await presenter.BeginUseCase();

            // A refused auth code falls back to BeginPreSession with no WarpDrive credentials, and
            // the cached code is cleared so it is not tried again.
            Assert.Equal(new[] { "Reconnect", "BeginPreSession" }, harness.Router.Calls);
            Assert.Null(harness.Router.WarpDriveCredentials);
            Assert.Null(harness.Sessions.CurrentSession.CachedAuthCode);
        }

        /// <summary>
        /// The cached password is checked by a fresh sign-in: the right one completes, and a wrong
        /// one falls back to a full sign-in.
        /// </summary>
        [Theory]
        [InlineData("Passw0rd!", "Reauthenticate,Complete")]
        [InlineData("wrong", "Reauthenticate,BeginPreSession")]
        public async Task Reauthenticate_CachedCredentials_SignInOrFallBack(string cachedPassword, string calls)
        {
            using var harness = new SignInHarness();
            harness.Sessions.CurrentSession = new Session
            {
                RegistrationCode = new RegistrationCode { Code = WarpDriveCode }, CachedUsername = "alice",
                CachedPassword = StringUtils.ToSecureString(cachedPassword),
            };
            harness.Manager.BeginReauthenticate();
            var presenter = new ReauthenticatePresenter(harness.Manager, harness.Sessions);
            presenter.Initialise(new ReauthenticateAuthenticationMethod());

            await presenter.BeginUseCase();

            Assert.Equal(calls.Split(','), harness.Router.Calls);
        }

        [Fact]
        public void BeginReauthenticate_NothingCached_StartsAFullSignIn()
        {
            using var harness = new SignInHarness();
            // With no current session, BeginReauthenticate routes to BeginPreSession at once.
            harness.Manager.BeginReauthenticate();
            Assert.Equal(new[] { "BeginPreSession" }, harness.Router.Calls);
        }

        /// <summary>
        /// Cases: the card's PIN as the harness accepts it continues to PCoIP provisioning with the
        /// allocated resource, another PIN goes to the error page with
        /// SmartCardAuthenticationFailed, and an empty PIN routes nowhere.
        /// </summary>
        [Theory]
        [InlineData("975310", "PcoipProvision")]
        [InlineData("000000", "Error")]
        [InlineData("", null)]
        public async Task SmartCardPin_CardSignInOnThePage_ContinuesToTheProtocolOnlyWithTheCardsPin(string pin, string call)
        {
            using var harness = new SignInHarness();
            await harness.Register(WarpDriveCode);
            // Handing the page a certificate makes the sign-in a smart card one, as the next
            // assertion checks.
            await SignInOnThePage(harness, WarpDriveCode, "d-9267000001", "erin", SignInHarness.Certificate("CN=Example Smart Card CA"));
            Assert.Equal(LoginType.SmartCard, harness.Sessions.CurrentSession.LoginType);
            // Earlier routes are cleared so only the PIN step's route is compared.
            harness.Router.Calls.Clear();
            var resource = new PcoipAllocatedResource { ResourceId = "ws-r5s4t3u2v" };
            var presenter = harness.SmartCardPin();
            presenter.SetInput(Recorder.Create<ISmartCardPinPresenterOutput>().Proxy);
            presenter.SetAllocatedResource(new BrokerAllocateResourceResponseDto { PcoipResource = resource });

            presenter.EnteredPin(StringUtils.ToSecureString(pin));

            Assert.Equal(call == null ? Array.Empty<string>() : new[] { call }, harness.Router.Calls);
            Assert.Equal(call == "PcoipProvision" ? resource : null, harness.Router.PcoipResource);
            Assert.Equal(call == "Error" ? ErrorCode.SmartCardAuthenticationFailed : null, harness.Router.Error?.ErrorCode);
        }
    }
}
