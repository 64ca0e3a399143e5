using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Events;
using WorkSpacesClient.Common.Services.Storage;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;
using WorkSpacesClient.Common.UseCases.DesktopUpdateUseCase;
using WorkSpacesClient.Common.UseCases.RegistrationUseCase;
using WorkSpacesClient.Common.UseCases.RegistrationUseCase.RegistrationManagementUseCase;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;
using WorkSpacesClient.Common.UseCases.ShellUseCase;
using WorkSpacesClient.Common.UseCases.StartupUseCase;
using WorkSpacesClient.Common.UseCases.UriSchemeUseCase;
using WorkSpacesClient.Windows.UseCases.DesktopUpdateUseCase;
using WorkSpacesServices;

namespace WorkSpacesClient.Tests.Registration
{
    /// <summary>The registration use cases joined as the container joins them, over a temporary device and the stand-in.</summary>
    public sealed class RegistrationHarness : IDisposable
    {
        /// <summary>
        /// Device, Events and Cobranding come from property initializers, which run before this
        /// body, so they are already set here. Settings must be built before Registration and
        /// Update take it.
        /// </summary>
        public RegistrationHarness()
        {
            Services = new WorkSpacesServicesStandIn();
            Settings = NewSettings();
            Registration = new RegistrationInteractor(Services, Settings, new ClientCustomizationCache(), Cobranding);
            _updateWorker = new DesktopUpdateWorker();
            // The update info worker shares the device, events and settings that the registration
            // side uses.
            Update = new DesktopUpdateInteractor(Device, new DesktopUpdateGateway(_updateWorker,
                new DesktopUpdateInfoWorker(Device, new FileWorker(), Events, Settings), new DesktopUpdateNetworkWorker()), Events);
        }

        private readonly DesktopUpdateWorker _updateWorker;
        public TestDevice Device { get; } = new TestDevice();
        public RegistrationEvent Events { get; } = new RegistrationEvent();
        public WorkSpacesServicesStandIn Services { get; }
        public SettingPersistenceInteractor Settings { get; }
        public RegistrationInteractor Registration { get; }
        public CobrandingInteractor Cobranding { get; } = new CobrandingInteractor();
        public DesktopUpdateInteractor Update { get; }
        public Router Router { get; } = new Router();

        /// <summary>
        /// A fresh interactor reads the stored file, while the harness's Settings can still answer
        /// from memory, as the registration management tests show after saving is turned off.
        /// </summary>
        public SettingPersistenceInteractor NewSettings() =>
            new SettingPersistenceInteractor(new FileStorageProvider<RegistrationSettingsPersistenceEntity>(Device), Events);

        public (RegistrationPresenter, List<Call>) RegistrationPage() =>
            Recorded<RegistrationPresenter, IRegistrationPresenterOutput>(new RegistrationPresenter(Router, Settings, Registration, Update));

        public (RegistrationManagementPresenter, List<Call>) ManagementDialog(ISessionManager sessionManager) =>
            Recorded<RegistrationManagementPresenter, IRegistrationManagementPresenterOutput>(
                new RegistrationManagementPresenter(Settings, sessionManager, Services));

        /// <summary>
        /// Every output call of the presenter is added to the returned list, in call order.
        /// </summary>
        private static (TPresenter, List<Call>) Recorded<TPresenter, TOutput>(TPresenter presenter) where TPresenter : PresenterBase<TOutput> where TOutput : class, IPresenterOutputBase
        {
            var calls = new List<Call>();
            presenter.SetInput(Recorder.Create<TOutput>(calls));
            return (presenter, calls);
        }

        /// <summary>
        /// Builds a startup presenter from command line arguments, setting a launch URI only when
        /// one is given.
        /// </summary>
        public StartupPresenter Startup(string[] args, string uri = null)
        {
            var cli = new CliGateway();
            cli.SetArguments(args);
            var link = new UriSchemeGateway();
            if (uri != null)
            {
                link.SetUri(uri);
            }
            return new StartupPresenter(Router, cli, link, Settings, Registration, Update);
        }

        /// <summary>
        /// CreateDirectory returns the folder even when it already exists. The file is a one-item
        /// appcast whose sparkle:version attribute carries the given version.
        /// </summary>
        public void WriteAppcast(string fileName, string version) =>
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Device.AppDataFolder).FullName, fileName),
                "<rss xmlns:sparkle=\"http://www.andymatuschak.org/xml-namespaces/sparkle\"><channel><item><title>WorkSpaces</title>" +
                $"<enclosure url=\"https://example.invalid/setup.msi\" sparkle:version=\"{version}\" /></item></channel></rss>");

        public void Dispose()
        {
            _updateWorker.Dispose();
            Device.Dispose();
        }
    }

    /// <summary>
    /// Records each page navigated to, in order, and keeps the startup config from the last
    /// pre-session navigation.
    /// </summary>
    public class Router : IStartupRouter, IRegistrationRouter, IShellRouter
    {
        public List<string> Pages { get; } = new List<string>();
        public StartUpConfigDto Config { get; private set; }

        public void NavigateToRegisterUseCase() => Pages.Add("Registration");

        public void NavigateToHomerunUseCase(string homerunFile) => Pages.Add("Homerun");

        public void NavigateToBeginPresessionUseCase(bool newSession, StartUpConfigDto startUpConfigDto)
        {
            Pages.Add("BeginPreSession");
            Config = startUpConfigDto;
        }
    }
}
