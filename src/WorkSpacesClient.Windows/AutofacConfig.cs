/*
 * Configures the Autofac container for the Windows client: WindowsBootstrap overrides
 * InitializeContainer to register routers, view models, gateways, interactors and platform
 * services with their lifetimes, then offers accessors that resolve startup and shell objects from
 * the container held in the inherited _container field. The IMainWindow passed to the constructor
 * is kept in a field and registered, so any component asking for the main window receives that
 * same object. SingleInstance shares one object per container, ExternallyOwned leaves disposal to
 * the caller, and registrations with neither create a fresh, container-owned instance on each
 * resolve.
 */
using Autofac;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.InSession.Audio;
using WorkSpacesClient.Common.InSession.Highlander;
using WorkSpacesClient.Common.Services.Storage;
using WorkSpacesClient.Common.UseCases.AddInsUseCase;
using WorkSpacesClient.Common.UseCases.AddInsUseCase.Browser;
using WorkSpacesClient.Common.UseCases.Authenticate;
using WorkSpacesClient.Common.UseCases.Authenticate.DeviceAuthentication;
using WorkSpacesClient.Common.UseCases.BeginPreSessionUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways;
using WorkSpacesClient.Common.UseCases.CommonInteractors;
using WorkSpacesClient.Common.UseCases.DesktopDeviceRedirectionUseCase;
using WorkSpacesClient.Common.UseCases.DesktopUpdateUseCase;
using WorkSpacesClient.Common.UseCases.DisplayWorkspaceStatusUseCase;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;
using WorkSpacesClient.Common.UseCases.ExternalSettingsUseCase;
using WorkSpacesClient.Common.UseCases.HighlanderHomerunUseCase;
using WorkSpacesClient.Common.UseCases.MenuUseCase;
using WorkSpacesClient.Common.UseCases.MenuUseCase.MenuActions;
using WorkSpacesClient.Common.UseCases.PrepareWorkspaceUseCase;
using WorkSpacesClient.Common.UseCases.RegistrationUseCase;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.IncreaseVolumeSizeUseCase;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase;
using WorkSpacesClient.Common.UseCases.SessionEndedUseCase;
using WorkSpacesClient.Common.UseCases.SessionProvisionUseCase;
using WorkSpacesClient.Common.UseCases.ShellUseCase;
using WorkSpacesClient.Common.UseCases.SmartCardPinUseCase;
using WorkSpacesClient.Common.UseCases.StartupUseCase;
using WorkSpacesClient.Common.UseCases.UriSchemeUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.Windows.InSession;
using WorkSpacesClient.Windows.InSession.Dcv;
using WorkSpacesClient.Windows.InSession.Highlander;
using WorkSpacesClient.Windows.InSession.Highlander.Audio;
using WorkSpacesClient.Windows.InSession.Pcoip;
using WorkSpacesClient.Windows.UI.WebControl.WebViewRunningProperties;
using WorkSpacesClient.Windows.UseCases.AboutWorkspacesUseCase;
using WorkSpacesClient.Windows.UseCases.AboutWorkspacesUseCase.CreditsViewerUseCase;
using WorkSpacesClient.Windows.UseCases.AddInsUseCase;
using WorkSpacesClient.Windows.UseCases.AddInsUseCase.Browser;
using WorkSpacesClient.Windows.UseCases.AutoLogUploadUseCase;
using WorkSpacesClient.Windows.UseCases.Authenticate;
using WorkSpacesClient.Windows.UseCases.Authenticate.DeviceAuthentication;
using WorkSpacesClient.Windows.UseCases.Authenticate.Reauthenticate;
using WorkSpacesClient.Windows.UseCases.Authenticate.Reconnect;
using WorkSpacesClient.Windows.UseCases.Authenticate.SSOAuthentication;
using WorkSpacesClient.Windows.UseCases.Authenticate.WarpDriveAuthentication;
using WorkSpacesClient.Windows.UseCases.BeginAuthenticatorUseCase;
using WorkSpacesClient.Windows.UseCases.BeginPreSessionUseCase;
using WorkSpacesClient.Windows.UseCases.ChangeLanguageUseCase;
using WorkSpacesClient.Windows.UseCases.DesktopDeviceRedirectionUseCase;
using WorkSpacesClient.Windows.UseCases.DesktopUpdateUseCase;
using WorkSpacesClient.Windows.UseCases.DisplayWorkspaceStatusUseCase;
using WorkSpacesClient.Windows.UseCases.EndPoolsSessionUseCase;
using WorkSpacesClient.Windows.UseCases.ErrorDialogUseCase;
using WorkSpacesClient.Windows.UseCases.ErrorUseCase;
using WorkSpacesClient.Windows.UseCases.FileTransferUseCase;
using WorkSpacesClient.Windows.UseCases.HardwareAccelerationUseCase;
using WorkSpacesClient.Windows.UseCases.HealthCheckUseCase;
using WorkSpacesClient.Windows.UseCases.HelperUseCase;
using WorkSpacesClient.Windows.UseCases.HighlanderHomerunUseCase;
using WorkSpacesClient.Windows.UseCases.IdleDisconnectTimeout;
using WorkSpacesClient.Windows.UseCases.MenuUseCase;
using WorkSpacesClient.Windows.UseCases.PcoipSessionProvisionUseCase;
using WorkSpacesClient.Windows.UseCases.PrepareWorkspaceUseCase;
using WorkSpacesClient.Windows.UseCases.ProxyUseCase;
using WorkSpacesClient.Windows.UseCases.RegistrationManagementUseCase;
using WorkSpacesClient.Windows.UseCases.RegistrationUseCase;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.ChangeComputeTypeUseCase;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.IncreaseVolumeSizeUseCase;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.RebootUseCase;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.RebuildUseCase;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.WorkspaceInfoUseCase;
using WorkSpacesClient.Windows.UseCases.SessionEndedUseCase;
using WorkSpacesClient.Windows.UseCases.ShellUseCase;
using WorkSpacesClient.Windows.UseCases.SmartCardPinUseCase;
using WorkSpacesClient.Windows.UseCases.StartupUseCase;
using WorkSpacesClient.Windows.UseCases.StreamingSetttingsUseCase;
using WorkSpacesClient.Windows.WindowManager;
using WorkSpacesClient.Windows.UseCases.CommonInteractors;
using WorkSpacesClient.Windows.UseCases.ExternalSettingsUseCase;
using WorkSpacesClient.WindowsCommon.Infrastructure;
using WorkSpacesClient.Windows.ipc;

namespace WorkSpacesClient.Windows;

public class WindowsBootstrap : BaseBootstrap
{
   /// <summary>
   /// Supplied by the caller and returned by the IMainWindow registrations below, so the container
   /// never constructs a main window itself.
   /// </summary>
   private readonly IMainWindow _mainWindow;

   public WindowsBootstrap(IMainWindow mainWindow)
   {
       _mainWindow = mainWindow;
   }

   /// <summary>
   /// Each call adds registrations to the builder it is given; order matters only where a service
   /// is registered more than once, because Autofac then resolves the last registration by default.
   /// </summary>
   protected override void InitializeContainer(ContainerBuilder builder)
   {
       #region UseCases
       
       // Configuration, device, navigation and time zone services are singletons, so every
       // consumer receives the same instance.
       builder.RegisterType<WindowsAppConfig>().As<IAppConfig>().SingleInstance();

       builder.RegisterType<WindowsDevice>().As<IDevice>().SingleInstance();

       builder.RegisterType<NavigationService>().As<INavigationService>().SingleInstance();

       builder.RegisterType<WindowsTimeZoneService>().As<ITimeZoneService>().SingleInstance();

       // Not SingleInstance, so each resolve creates a new router; ExternallyOwned stops the
       // container from disposing it, leaving that to whoever resolved it.
       builder.RegisterType<StartupRouter>().As<IStartupRouter>().ExternallyOwned();

       // Default lifetime: a new router per resolve, disposed by the lifetime scope that created
       // it if it is disposable.
       builder.RegisterType<ShellRouter>().As<IShellRouter>();

       // Shared, so GetShellViewModel and every component depending on ShellViewModel receive one
       // instance.
       builder.RegisterType<ShellViewModel>().SingleInstance();

       // One shared WpfWindowManager backs every listed interface, so resolving the window
       // manager, the main thread or any of these menu actions yields the same object and its
       // state.
       builder.RegisterType<WpfWindowManager>()
           .As<IWpfWindowManager>()
           .As<IWindowManager>()
           .As<IMainThread>()
           .As<IDisconnectWorkspaceMenuAction>()
           .As<ISendCtrlAltDeleteMenuAction>()
           .As<IToggleFullScreenMenuAction>()
           .As<IToggleFullScreenOnSelectedMonitorsMenuAction>()
           .As<IFocusEscapeSessionMenuAction>()
           .As<IMinimizedClientMenuAction>()
           .SingleInstance();

       // The pre-session router and view model pairs are ExternallyOwned: a new object per
       // resolve, with disposal left to the caller.
       builder.RegisterType<RegistrationRouter>().As<IRegistrationRouter>().ExternallyOwned();
       builder.RegisterType<RegistrationViewModel>().ExternallyOwned();

       builder.RegisterType<SmartCardPinRouter>().As<ISmartCardPinRouter>().ExternallyOwned();
       builder.RegisterType<SmartCardPinViewModel>().ExternallyOwned();

       builder.RegisterType<BeginPreSessionRouter>().As<IBeginPreSessionRouter>().ExternallyOwned();
       builder.RegisterType<BeginPreSessionViewModel>().ExternallyOwned();

       builder.RegisterType<BeginAuthenticatorViewModel>().ExternallyOwned();

       builder.RegisterType<WarpDriveAuthenticationWebViewModel>().ExternallyOwned();
       builder.RegisterType<SSOAuthenticationViewModel>().ExternallyOwned();
       builder.RegisterType<DeviceAuthenticationViewModel>().ExternallyOwned();
       // Unlike the neighbouring view models these two are container-owned, so a disposable
       // instance is disposed when its lifetime scope ends.
       builder.RegisterType<ReconnectViewModel>();
       builder.RegisterType<ReauthenticateViewModel>();

       builder.RegisterType<AuthenticateRouter>().As<IAuthenticateRouter>();

       builder.RegisterType<DisplayWorkspaceStatusRouter>().As<IDisplayWorkspaceStatusRouter>().ExternallyOwned();
       builder.RegisterType<DisplayWorkspaceStatusViewModel>().ExternallyOwned();

       builder.RegisterType<HighlanderHomerunRouter>().As<IHighlanderHomerunRouter>();
       builder.RegisterType<HomerunViewModel>();

       builder.RegisterType<PrepareWorkspaceRouter>().As<IPrepareWorkspaceRouter>().ExternallyOwned();
       builder.RegisterType<PrepareWorkspaceViewModel>().ExternallyOwned();

       builder.RegisterType<SessionProvisionRouter>().As<ISessionProvisionRouter>().ExternallyOwned();
       builder.RegisterType<SessionProvisionViewModel>().ExternallyOwned();

       builder.RegisterType<SessionEndedRouter>().As<ISessionEndedRouter>().ExternallyOwned();
       builder.RegisterType<SessionEndedViewModel>().ExternallyOwned();

       builder.RegisterType<InSessionRouter>().As<IInSessionRouter>();

       // Registered as concrete types only, so they must be resolved by class name; each resolve
       // builds a new adapter, while the session factory below is one per container.
       builder.RegisterType<WindowsDcvProtocolAdapter>();
       builder.RegisterType<WindowsPcoipProtocolAdapter>();
       builder.RegisterType<WindowsHighlanderProtocolAdapter>();

       builder.RegisterType<WindowsSessionFactory>().SingleInstance();

       builder.RegisterType<MenuRouter>().As<IMenuRouter>();

       // Every consumer of IMenuPresenterOutput gets this single coordinator.
       builder.RegisterType<MenuCoordinator>().As<IMenuPresenterOutput>().SingleInstance();
       
       builder.RegisterType<DefaultCertStoreGateway>().As<ICertStoreGateway>();

       #endregion

       #region Common

       builder.RegisterType<ViewToViewModelMapper>();

       // AsSelf plus the interface on a SingleInstance registration makes DialogService and the
       // Common IDialogService resolve to the same object; the qualified name selects the
       // interface in WorkSpacesClient.Common.Infrastructure.
       builder.RegisterType<DialogService>().AsSelf().As<WorkSpacesClient.Common.Infrastructure.IDialogService>().SingleInstance();

       // The interactor is shared, while its gateway and worker are built anew on each resolve.
       builder.RegisterType<DesktopUpdateInteractor>().As<IDesktopUpdateInteractor>().SingleInstance();
       builder.RegisterType<DesktopUpdateGateway>().As<IDesktopUpdateGateway>();

       // The qualified name selects the worker interface from the Common desktop update namespace.
       builder.RegisterType<DesktopUpdateWorker>().As<WorkSpacesClient.Common.UseCases.DesktopUpdateUseCase.IDesktopUpdateWorker>();

       // The qualified name selects the Windows HelperManager; one instance per container.
       builder.RegisterType<WorkSpacesClient.Windows.UseCases.HelperUseCase.HelperManager>().As<IHelperManager>().SingleInstance();

       #endregion
       
       #region UseCase two

       builder.RegisterType<DesktopUpdateNetworkWorker>().As<IDesktopUpdateNetworkWorker>();
       // The qualified name selects the Windows DesktopUpdateInfoWorker class.
       builder.RegisterType<WorkSpacesClient.Windows.UseCases.DesktopUpdateUseCase.DesktopUpdateInfoWorker>().As<IDesktopUpdateInfoWorker>();

       builder.RegisterType<OutputAudioEngine>().As<IOutputAudioEngine>();

       // These per-resolve registrations are overridden for normal resolution by the
       // SingleInstance registrations of the same types further down.
       builder.RegisterType<ProxyViewModel>();

       builder.RegisterType<HardwareAccelerationViewModel>();

       builder.RegisterType<ChangeComputeTypeViewModel>();
       builder.RegisterType<SwitchRunningModeRouter>().As<ISwitchRunningModeRouter>();
       builder.RegisterType<SwitchRunningModeViewModel>();
       builder.RegisterType<SwitchRunningModeTransitionViewModel>();

       builder.RegisterType<IncreaseVolumeSizeViewModel>();
       builder.RegisterType<IncreaseVolumeSizeRouter>().As<IIncreaseVolumeSizeRouter>();
       builder.RegisterType<ConfirmationPageViewModel>();

       // Autofac resolves the last registration of a service by default, so these make
       // ProxyViewModel and HardwareAccelerationViewModel shared, unlike the earlier lines for the
       // same types.
       builder.RegisterType<ProxyViewModel>().SingleInstance();
       builder.RegisterType<HardwareAccelerationViewModel>().SingleInstance();
       builder.RegisterType<ChangeLanguageViewModel>().SingleInstance();

       builder.RegisterType<DevicePopupViewModel>();

       // The delegate ignores the context and returns the field, so every resolve yields the
       // window given to the constructor.
       builder.Register(context => _mainWindow).As<IMainWindow>();
  
       #endregion

       #region UseCase three

       
       builder.RegisterType<RegistrationManagementViewModel>();
     
       builder.RegisterType<AboutWorkspacesViewModel>();

       builder.RegisterType<DesktopDeviceRedirectionGateway>().As<IDesktopDeviceRedirectionGateway>();

       #endregion

       #region Error Handlers

       builder.RegisterType<ErrorViewModel>();
       builder.RegisterType<ErrorRouter>().As<IErrorRouter>();
       
       builder.RegisterType<HealthCheckViewModel>();

       builder.RegisterType<RebootViewModel>();
       builder.RegisterType<RebuildViewModel>();

       builder.RegisterType<EndPoolsSessionViewModel>();


       builder.RegisterType<WorkspaceInfoViewModel>();

       #endregion

       #region UseCase four

       // The partial name resolves relative to WorkSpacesClient.Windows, so this registers the
       // Windows infrastructure PerformanceCounter, one per container.
       builder.RegisterType<Infrastructure.Diagnostics.PerformanceCounter>().As<IPerformanceCounter>().SingleInstance();
       builder.RegisterType<WindowsHighlanderWrapper>().As<IHighlanderWrapper>();

       builder.RegisterType<StreamingSettingsViewModel>();

       builder.RegisterType<FileTransferViewModel>();

       #endregion
       
       // One shared watcher, but ExternallyOwned keeps the container from disposing it, so its
       // owner must release it.
       builder.RegisterType<UsbDevicesWatcher>().As<IUsbDevicesWatcher>().SingleInstance().ExternallyOwned();
       // Resolving UsbNotificator or IUsbNotificator returns the same shared instance.
       builder.RegisterType<UsbNotificator>().AsSelf().As<IUsbNotificator>().SingleInstance();

       // Registers the constructor-supplied window again under IMainWindow; both delegates return
       // the same object, so either registration gives the same result.
       builder.Register<IMainWindow>(context => _mainWindow);
       
       builder.RegisterType<WindowsExternalSettingsGateway>().As<IExternalSettingsGateway>();

       // A closed generic registration: only the WebViewRunningPropertiesEntity provider is mapped
       // to file storage here.
       builder.RegisterType<FileStorageProvider<WebViewRunningPropertiesEntity>>().As<IPersistenceProvider<WebViewRunningPropertiesEntity>>();

       #region UseCase four

       builder.RegisterType<CreditsViewerViewModel>();

       #endregion
       
       #region AboutWorkSpacesUseCase

       // Concrete type only, so consumers must ask for AboutWorkSpacesRouter itself.
       builder.RegisterType<AboutWorkSpacesRouter>();

       #endregion

       #region Infrastructure


       // Platform information, thin client, SSO client and browser services are each one instance
       // per container.
       builder.RegisterType<WmiInteractor>().As<IWmiInteractor>().SingleInstance();
       builder.RegisterType<WindowsDeviceInformationInteractor>().As<IDeviceInformationInteractor>().SingleInstance();
       builder.RegisterType<WindowsThinClient>().As<IThinClient>().SingleInstance();
       builder.RegisterType<SSOAuthenticationClient>().SingleInstance();
       builder.RegisterType<WindowsBrowser>().As<IBrowser>().SingleInstance();

       // AutoActivate builds the manager as soon as the container is built, even if nothing
       // resolves it, so its constructor runs at startup; the qualified name selects the Common
       // AddInsManager.
       builder.RegisterType<WorkSpacesClient.Common.UseCases.AddInsUseCase.AddInsManager>().As<IAddInsManager>().SingleInstance().AutoActivate();
       builder.RegisterType<AddInRouter>().As<IAddInRouter>();
       builder.RegisterType<AddInsWindowManager>().As<IAddInsWindowManager>().SingleInstance();

       #endregion

       builder.RegisterType<ErrorDialogViewModel>();
       builder.RegisterType<TeamsFullscreenErrorDialogViewModel>();

       // global:: starts lookup at the root namespace, so InSession names the top-level namespace
       // rather than WorkSpacesClient.Windows.InSession or WorkSpacesClient.Common.InSession.
       builder.RegisterType<global::InSession.WSE.WSEClientPropertiesFactory>().As<global::InSession.WSE.IWSEClientPropertiesFactory>().SingleInstance();
       // Shared, unlike IdleDisconnectTimeoutViewModel on the next line, which is new on each
       // resolve.
       builder.RegisterType<AutoLogUploadViewModel>().SingleInstance();
       builder.RegisterType<IdleDisconnectTimeoutViewModel>();

       // AsImplementedInterfaces exposes the class under every interface it implements, all served
       // by one shared instance; without AsSelf it cannot be resolved by its own class name.
       builder.RegisterType<WorkSpacesServices.WorkSpacesServicesStandIn>().AsImplementedInterfaces().SingleInstance();
   }

   /// <summary>
   /// These accessors read the inherited _container, so they work only once that field holds a
   /// built container; each Resolve applies the lifetime registered for the type.
   /// </summary>
   public StartupPresenter GetStartupPresenter() => _container.Resolve<StartupPresenter>();
   public ShellViewModel GetShellViewModel() => _container.Resolve<ShellViewModel>();
   public ShellPresenter GetShellPresenter() => _container.Resolve<ShellPresenter>();
   /// <summary>
   /// Hands out the container itself, so callers can resolve anything registered and share its
   /// singletons.
   /// </summary>
   public IContainer GetContainer() => _container;
   public UriSchemeGateway GetUriSchemeGateway() => _container.Resolve<UriSchemeGateway>();
   public CliGateway GetCliGateway() => _container.Resolve<CliGateway>();
}
