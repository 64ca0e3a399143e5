using Autofac;
using WorkSpacesClient.Common.Events;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Services.Storage;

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
        }

        public void Dispose()
        {
            _container?.Dispose();
        }
    }
}
