/*
 * Builds the sign-in presenters over shared parts: one TestDevice for file storage, one
 * WorkSpacesServicesStandIn, one SessionManager, one Router and one AuthenticateManager. A test
 * can run one page and read what the next page would see. Factory methods build a new presenter on
 * each call. Some of them share the Branding and Cobranding properties; the others get fresh
 * instances. Dispose releases the update worker and the device, so a test should hold the harness
 * in a using.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Events;
using WorkSpacesClient.Common.Services.Storage;
using WorkSpacesClient.Common.UseCases.Authenticate;
using WorkSpacesClient.Common.UseCases.Authenticate.WarpDriveAuthentication;
using WorkSpacesClient.Common.UseCases.BeginPreSessionUseCase;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;
using WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods;
using WorkSpacesClient.Common.UseCases.DesktopUpdateUseCase;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;
using WorkSpacesClient.Common.UseCases.SettingUseCase;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;
using WorkSpacesClient.Common.UseCases.SmartCardPinUseCase;
using WorkSpacesClient.Common.UseCases.StartupUseCase;
using WorkSpacesClient.Windows.UseCases.DesktopUpdateUseCase;
using WorkSpacesServices;

namespace WorkSpacesClient.Tests.SignIn
{
    /// <summary>The sign-in use cases joined as the container joins them, over a temporary device and the services stand-in.</summary>
    public sealed class SignInHarness : IDisposable
    {
        /// <summary>
        /// Property initializers run before the constructor body, so Device, Services, Sessions and
        /// Router already exist here. These parts are built in the body because an initializer
        /// cannot refer to other instance members.
        /// </summary>
        public SignInHarness()
        {
            Settings = new SettingPersistenceInteractor(new FileStorageProvider<RegistrationSettingsPersistenceEntity>(Device), new RegistrationEvent());
            Manager = new AuthenticateManager(Router, Sessions, Services);
            _updateWorker = new DesktopUpdateWorker();
            // The update interactor and its info worker both read the same Settings and Device.
            // The worker is kept in a field so Dispose can release it.
            Update = new DesktopUpdateInteractor(Device, new DesktopUpdateGateway(_updateWorker,
                new DesktopUpdateInfoWorker(Device, new FileWorker(), new RegistrationEvent(), Settings), new DesktopUpdateNetworkWorker()), new RegistrationEvent());
        }

        private readonly DesktopUpdateWorker _updateWorker;
        public DesktopUpdateInteractor Update { get; }

        public TestDevice Device { get; } = new TestDevice();
        public WorkSpacesServicesStandIn Services { get; } = new WorkSpacesServicesStandIn();
        public SettingPersistenceInteractor Settings { get; }
        public SessionManager Sessions { get; } = new SessionManager();
        public Router Router { get; } = new Router();
        public AuthenticateManager Manager { get; }
        /// <summary>
        /// Tests add certificates to this list. CertStore hands back the same list, so certificates
        /// added later are still seen.
        /// </summary>
        public List<X509Certificate2> DeviceCertificates { get; } = new List<X509Certificate2>();

        /// <summary>
        /// Each read builds a new settings interactor, all of them over the same device storage.
        /// </summary>
        public ISettingsInteractor SettingsInteractor => new SettingsInteractor(new FileStorageProvider<ClientSettingsPersistenceEntity>(Device),
            new FileStorageProvider<DCVSessionPeripheralSettingsPersistenceEntity>(Device), new FileStorageProvider<DisplaySettingsPersistenceEntity>(Device));

        public ICertStoreGateway CertStore => new DeviceCertStore(DeviceCertificates);

        /// <summary>
        /// Writes the current registration straight into the settings, skipping the registration
        /// page. remember-me is off unless asked for.
        /// </summary>
        public Task Register(string code, bool rememberMe = false) =>
            Settings.SetCurrentRegistration(new RegistrationCodePersistenceEntity { RegistrationCode = code, RememberMe = rememberMe });

        /// <summary>
        /// Only BeginPreSession gets these two shared instances. WarpDrive and SmartCardPin each
        /// get new ones.
        /// </summary>
        public ClientCustomizationCache Branding { get; } = new ClientCustomizationCache();

        public CobrandingInteractor Cobranding { get; } = new CobrandingInteractor();

        public BeginPreSessionPresenter BeginPreSession() => new BeginPreSessionPresenter(Router, Settings, Services, Branding, Cobranding);

        /// <summary>
        /// The services object is passed twice because it serves two of the constructor's
        /// parameters.
        /// </summary>
        public WarpDriveAuthenticationPresenter WarpDrive() => new WarpDriveAuthenticationPresenter(Manager, SettingsInteractor, Services,
            Services, Settings, new CobrandingInteractor(), new ClientCustomizationCache(), Router, Device, Update);

        public SmartCardPinPresenter SmartCardPin() => new SmartCardPinPresenter(Router, Services, Sessions, new CobrandingInteractor(), new ClientCustomizationCache());

        /// <summary>Waits up to two seconds for the sign-in to complete: a page's answer is handled off the caller's thread.</summary>
        public async Task SignInCompleted()
        {
            // At most 100 waits of 20 ms each, i.e. two seconds. On timeout it returns without
            // throwing and leaves the failure to the caller's assertions.
            for (var i = 0; i < 100 && !Router.Calls.Contains("Complete"); i++)
            {
                await Task.Delay(20);
            }
        }

        /// <summary>The auth code the stand-in's sign-in pages put in their redirect for what the user typed.</summary>
        public static string PageAuthCode(string directoryId, string user, string password) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(directoryId + "\n" + user + "\n" + password));

        /// <summary>
        /// Issues a certificate for CN=device-1 under the given issuer name, signed with a separate
        /// issuer key. CertificateRequest.Create attaches no private key, so both keys can be
        /// disposed on return.
        /// </summary>
        public static X509Certificate2 Certificate(string issuer)
        {
            using var key = RSA.Create(2048);
            using var issuerKey = RSA.Create(2048);
            var request = new CertificateRequest("CN=device-1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // A random GUID gives a 16-byte serial, so every certificate made here is distinct.
            var serial = Guid.NewGuid().ToByteArray();
            return request.Create(new X500DistinguishedName(issuer), X509SignatureGenerator.CreateForRSA(issuerKey, RSASignaturePadding.Pkcs1),
                DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(30), serial);
        }

        public void Dispose()
        {
            _updateWorker.Dispose();
            Device.Dispose();
        }

        private sealed class DeviceCertStore : ICertStoreGateway
        {
            private readonly List<X509Certificate2> _certificates;
            public DeviceCertStore(List<X509Certificate2> certificates) => _certificates = certificates;
            /// <summary>
            /// Returns the live list, not a copy.
            /// </summary>
            public IEnumerable<X509Certificate2> GetDeviceCertificates() => _certificates;
        }
    }

    /// <summary>The routers of the sign-in pages: records where each page sent the user.</summary>
    public sealed class Router : IAuthenticateRouter, IBeginPreSessionRouter, ISmartCardPinRouter
    {
        /// <summary>
        /// One entry per navigation, in call order, which tests compare as a whole.
        /// </summary>
        public List<string> Calls { get; } = new List<string>();
        public List<BaseAuthenticationMethod> Methods { get; private set; }
        public StartUpConfigDto Config { get; private set; }
        public ErrorContextDto Error { get; private set; }
        public WarpdriveSuccessAuthCredentials WarpDriveCredentials { get; private set; }
        public PcoipAllocatedResource PcoipResource { get; private set; }

        public void NavigateToAuthenticationCompleteUseCase() => Calls.Add("Complete");
        public void NavigateToBeginPreSessionUseCase(WarpdriveSuccessAuthCredentials credentials) { WarpDriveCredentials = credentials; Calls.Add("BeginPreSession"); }
        public void NavigateToRegisterUseCase() => Calls.Add("Register");
        public void NavigateToReauthenticate() => Calls.Add("Reauthenticate");
        /// <summary>
        /// Only the navigation name is recorded here; the method and config are not kept.
        /// </summary>
        public void NavigateToWarpDrive(WarpDriveAuthenticationMethod method, StartUpConfigDto startUpConfigDto) => Calls.Add("WarpDrive");
        public void NavigateToSSO(SSOAuthenticationMethod method, StartUpConfigDto startUpConfigDto) => Calls.Add("SSO");
        public void NavigateToReconnect(ReconnectAuthenticationMethod method) => Calls.Add("Reconnect");
        public void NavigateToDeviceAuth(DeviceAuthenticationMethod method, StartUpConfigDto startUpConfigDto) => Calls.Add("Device");
        /// <summary>
        /// Keeps the error context so tests can read its ErrorCode.
        /// </summary>
        public void NavigateToErrorUseCase(ErrorContextDto context) { Error = context; Calls.Add("Error"); }
        public void NavigateToPcoipSessionProvisionUseCase(PcoipAllocatedResource resource) { PcoipResource = resource; Calls.Add("PcoipProvision"); }

        public void NavigateToAuthenticationUseCase(IEnumerable<BaseAuthenticationMethod> methods, StartUpConfigDto startUpConfigDto)
        {
            // ToList keeps a copy of the methods as they were when navigation happened.
            Methods = methods.ToList();
            Config = startUpConfigDto;
            Calls.Add("Authenticate");
        }
    }
}
