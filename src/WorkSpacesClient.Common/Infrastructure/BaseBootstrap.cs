/*
 * Assembles the Autofac container: shared registrations, then the subclass's, then the build,
 * after which logging starts in the folder the resolved IAppConfig names. Presenters are
 * externally owned, so the container never disposes them; Dispose releases everything else it
 * tracks.
 */
using Autofac;
using WorkSpacesClient.Common.Events;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.InSession.Highlander;
using WorkSpacesClient.Common.InSession.Highlander.Message;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.Infrastructure.Events;
using WorkSpacesClient.Common.Services.Storage;
using WorkSpacesClient.Common.UseCases.Authenticate;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;
using WorkSpacesClient.Common.UseCases.CommonInteractors;
using WorkSpacesClient.Common.UseCases.DesktopUpdateUseCase;
using WorkSpacesClient.Common.UseCases.RegistrationUseCase;
using WorkSpacesClient.Common.UseCases.SettingUseCase;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;
using WorkSpacesClient.Common.UseCases.StartupUseCase;
using WorkSpacesClient.Common.UseCases.UriSchemeUseCase;
using WorkSpacesClient.Common.UseCases.AddInsUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.Tracker;
using WorkSpacesClient.Common.UseCases.HealthCheckUseCase;
using WorkSpacesClient.Common.UseCases.MenuUseCase;
using WorkSpacesClient.Common.UseCases.SendFeedbackUseCase;

namespace WorkSpacesClient.Common.Infrastructure
{
    /// <summary>
    /// Builds the container: Common's own classes first, then the platform's (<see cref="InitializeContainer"/>),
    /// whose registrations win. The container is built by <see cref="Initialize"/>, not by the constructor,
    /// so that the platform's constructor has set its fields first.
    /// </summary>
    public abstract class BaseBootstrap : IDisposable
    {
        /// <summary>
        /// Null until Initialize has built it.
        /// </summary>
        protected IContainer _container;

        /// <summary>
        /// Must register IAppConfig, because RegisterCommon does not and Initialize resolves it
        /// right after the build; without it the resolve throws.
        /// </summary>
        protected abstract void InitializeContainer(ContainerBuilder builder);

        public void Initialize()
        {
            var builder = new ContainerBuilder();
            RegisterCommon(builder);
            InitializeContainer(builder);
            // No registration can be added after Build, so every override must happen in
            // InitializeContainer.
            _container = builder.Build();
            // IAppConfig's own dependencies must be registered too, since it is resolved from the
            // finished container.
            Log.Initialize(_container.Resolve<IAppConfig>().LogFolder);
        }

        private static void RegisterCommon(ContainerBuilder builder)
        {
            // Presenters: the navigation and dialog services resolve them by type and dispose them.
            builder.RegisterAssemblyTypes(typeof(BaseBootstrap).Assembly)
                .Where(type => typeof(PresenterBase).IsAssignableFrom(type) && type != typeof(MenuPresenter))
                .AsSelf()
                .ExternallyOwned();
            // Registered on its own and externally owned, like the scanned presenters, so whoever
            // resolves it disposes it.
            builder.RegisterType<StartupPresenter>().ExternallyOwned();
            // Kept out of the scan and shared as one instance, reachable only as
            // IMenuPresenterInput and not by its own type.
            builder.RegisterType<MenuPresenter>().As<IMenuPresenterInput>().SingleInstance();

            builder.RegisterType<UriSchemeGateway>().SingleInstance();
            builder.RegisterType<CliGateway>().SingleInstance();
            // These event objects are single instances, so whoever raises one and whoever
            // subscribes to it hold the same object.
            builder.RegisterType<NavigatingEvent>().SingleInstance();
            builder.RegisterType<RegistrationEvent>().As<IRegistrationEvent>().SingleInstance();
            builder.RegisterType<HostConnectedEvent>().SingleInstance();
            builder.RegisterType<FocusEvent>().SingleInstance();
            builder.RegisterType<DisconnectEvent>().SingleInstance();

            builder.RegisterType<FileWorker>().As<IFile>().SingleInstance();
            // Open generic: each IPersistenceProvider<T> resolves to FileStorageProvider<T>, a new
            // one per resolve since no lifetime is given.
            builder.RegisterGeneric(typeof(FileStorageProvider<>)).As(typeof(IPersistenceProvider<>));
            builder.RegisterType<SettingsInteractor>().As<ISettingsInteractor>().SingleInstance();
            builder.RegisterType<SettingPersistenceInteractor>().As<ISettingPersistenceInteractor>().SingleInstance();
            builder.RegisterType<InstanceSettingsInteractor>().As<IInstanceSettingsInteractor>().SingleInstance();
            builder.RegisterType<RegistrationInteractor>().SingleInstance();
            builder.RegisterType<DesktopUpdateInteractor>().As<IDesktopUpdateInteractor>().SingleInstance();
            // This gateway and the network worker below get a new instance on each resolve.
            builder.RegisterType<DesktopUpdateGateway>().As<IDesktopUpdateGateway>();
            builder.RegisterType<DesktopUpdateNetworkWorker>().As<IDesktopUpdateNetworkWorker>();

            builder.RegisterType<SessionManager>().As<ISessionManager>().SingleInstance();
            builder.RegisterType<AuthenticateManager>().As<IAuthenticateManager>().SingleInstance();
            builder.RegisterType<StateManager>().As<IStateManager>().SingleInstance();
            builder.RegisterType<CobrandingInteractor>().As<ICobrandingInteractor>().SingleInstance();
            builder.RegisterType<ClientCustomizationCache>().SingleInstance();
            builder.RegisterType<MenuInteractor>().SingleInstance();
            // Also a new interactor per resolve.
            builder.RegisterType<SendFeedbackInteractor>();
            builder.RegisterType<NetworkProbeGateway>().As<INetworkProbeGateway>().SingleInstance();
            builder.RegisterType<AddInsManagerNotifier>().As<IAddInsManagerNotifier>().SingleInstance();
            builder.RegisterType<ConnectAttemptTracker>().SingleInstance();

            builder.RegisterType<ProtocolManager>().SingleInstance();
            builder.RegisterType<InSessionInteractor>().SingleInstance();
            // Per dependency: each resolver gets its own tracker and timer, unlike the shared
            // ProtocolManager and InSessionInteractor.
            builder.RegisterType<InSessionMetricTracker>().As<IInSessionMetricTracker>();
            // The parser holds no fields; each resolve creates a new one.
            builder.RegisterType<HighlanderMessageParser>().As<IHighlanderMessageParser<HighlanderMessageBase>>();
            builder.RegisterType<WspGAChecker>().As<IWspGAChecker>().SingleInstance();
        }

        public void Dispose()
        {
            // Does nothing if Initialize never ran; otherwise disposes the container and the
            // disposable instances it owns.
            _container?.Dispose();
        }
    }
}
