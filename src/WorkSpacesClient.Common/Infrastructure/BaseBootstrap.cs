using Autofac;
using WorkSpacesClient.Common.Events;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.InSession.Highlander;
using WorkSpacesClient.Common.InSession.Highlander.Message;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.Services.Storage;
using WorkSpacesClient.Common.UseCases.AboutWorkspaceUseCase;
using WorkSpacesClient.Common.UseCases.AboutWorkspaceUseCase.CreditViewerUseCase;
using WorkSpacesClient.Common.UseCases.AddInsUseCase;
using WorkSpacesClient.Common.UseCases.AutoLogUploadUseCase;
using WorkSpacesClient.Common.UseCases.ChangeLanguageUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.Tracker;
using WorkSpacesClient.Common.UseCases.HardwareAccelerationUseCase;
using WorkSpacesClient.Common.UseCases.HealthCheckUseCase;
using WorkSpacesClient.Common.UseCases.IdleDisconnectTimeout;
using WorkSpacesClient.Common.UseCases.MenuUseCase;
using WorkSpacesClient.Common.UseCases.ProxyUseCase;
using WorkSpacesClient.Common.UseCases.SendFeedbackUseCase;
using WorkSpacesClient.Common.UseCases.StreamingSettingsUseCase;

namespace WorkSpacesClient.Common.Infrastructure
{
    /// <summary>
    /// Builds the container: Common's own classes first, then the platform's (<see cref="InitializeContainer"/>),
    /// whose registrations win. The container is built by <see cref="Initialize"/>, not by the constructor,
    /// so that the platform's constructor has set its fields first.
    /// </summary>
    public abstract class BaseBootstrap : IDisposable
    {
        protected IContainer _container;

        protected abstract void InitializeContainer(ContainerBuilder builder);

        public void Initialize()
        {
            var builder = new ContainerBuilder();
            RegisterCommon(builder);
            InitializeContainer(builder);
            _container = builder.Build();
            Log.Initialize(_container.Resolve<IAppConfig>().LogFolder);
        }

        private static void RegisterCommon(ContainerBuilder builder)
        {
            builder.RegisterType<NavigatingEvent>().SingleInstance();
            builder.RegisterType<FileWorker>().As<IFile>().SingleInstance();
            builder.RegisterGeneric(typeof(FileStorageProvider<>)).As(typeof(IPersistenceProvider<>));
            builder.RegisterType<HostConnectedEvent>().SingleInstance();
            builder.RegisterType<HighlanderMessageParser>().As<IHighlanderMessageParser<HighlanderMessageBase>>();
            builder.RegisterType<StateManager>().As<IStateManager>().SingleInstance();
            builder.RegisterType<FocusEvent>().SingleInstance();
            builder.RegisterType<DisconnectEvent>().SingleInstance();
            builder.RegisterType<ProtocolManager>().SingleInstance();
            builder.RegisterType<InSessionMetricTracker>().As<IInSessionMetricTracker>();
            builder.RegisterType<InSessionInteractor>().SingleInstance();
            builder.RegisterType<MenuInteractor>().SingleInstance();
            builder.RegisterType<MenuPresenter>().As<IMenuPresenterInput>().SingleInstance();
            builder.RegisterType<SendFeedbackInteractor>();
            builder.RegisterType<AddInsManagerNotifier>().As<IAddInsManagerNotifier>().SingleInstance();
            builder.RegisterType<ProxyPresenter>();
            builder.RegisterType<HardwareAccelerationPresenter>();
            builder.RegisterType<ChangeLanguagePresenter>();
            builder.RegisterType<AutoLogUploadPresenter>();
            builder.RegisterType<HealthCheckPresenter>();
            builder.RegisterType<AboutWorkspacePresenter>();
            builder.RegisterType<CreditViewerPresenter>();
            builder.RegisterType<StreamingSettingsPresenter>();
            builder.RegisterType<IdleDisconnectTimeoutPresenter>();
            builder.RegisterType<ConnectAttemptTracker>().SingleInstance();
        }

        public void Dispose()
        {
            _container?.Dispose();
        }
    }
}
