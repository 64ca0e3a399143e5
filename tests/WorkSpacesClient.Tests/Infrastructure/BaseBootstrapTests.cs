/*
 * Builds the common bootstrap's container and checks that it can resolve everything the common
 * assembly registers. TestBootstrap supplies the device, a fixed config and the services object,
 * and fills each platform interface, plus any interface whose name ends in "Router", with a
 * Recorder proxy. This lets the container satisfy dependencies that only the Windows program
 * provides. The test then collects every typed service registered by a common-assembly component
 * and resolves each one. The "Log" collection keeps this test from running in parallel with
 * LogTests.
 */
using System.Reflection;
using Autofac;
using Autofac.Core;
using WorkSpacesClient.Common.Infrastructure;
using Xunit;

namespace WorkSpacesClient.Tests.Infrastructure
{
    [Collection("Log")]
    public class BaseBootstrapTests
    {
        /// <summary>The Common interfaces the Windows program implements (its registrations load WPF).</summary>
        private static readonly string[] PlatformInterfaces =
        {
            "IDialogService", "IWindowManager", "IMainThread", "IUsbDevicesWatcher",
            "IDesktopDeviceRedirectionGateway", "IAddInsWindowManager", "IAddInRouter", "IDesktopUpdateWorker",
            "IDesktopUpdateInfoWorker", "IExternalSettingsGateway", "IDeviceInformationInteractor", "IThinClient",
            "IBrowser", "ITimeZoneService", "IPerformanceCounter", "IOutputAudioEngine", "IHighlanderWrapper",
            "ICertStoreGateway", "IMenuPresenterOutput",
            "IDisconnectWorkspaceMenuAction", "ISendCtrlAltDeleteMenuAction", "IToggleFullScreenMenuAction",
            "IToggleFullScreenOnSelectedMonitorsMenuAction", "IMinimizedClientMenuAction",
        };

        /// <summary>
        /// Exposes the protected _container so the test can inspect registrations, and overrides
        /// the registration hook to add the test-only services.
        /// </summary>
        private sealed class TestBootstrap : BaseBootstrap
        {
            private readonly TestDevice _device;

            public TestBootstrap(TestDevice device)
            {
                _device = device;
            }

            public IContainer Container => _container;

            protected override void InitializeContainer(ContainerBuilder builder)
            {
                // RegisterInstance hands out this exact device object, so the container and the
                // test share one app data folder.
                builder.RegisterInstance(_device).As<IDevice>();
                builder.RegisterInstance(new TestAppConfig(_device.AppDataFolder)).As<IAppConfig>();
                // AsImplementedInterfaces plus SingleInstance make every interface of the services
                // class resolve to one shared object.
                builder.RegisterType<WorkSpacesServices.WorkSpacesServicesStandIn>().AsImplementedInterfaces().SingleInstance();
                // The name match picks each interface listed in PlatformInterfaces and, for
                // example, IMenuRouter through its "Router" suffix.
                foreach (var type in typeof(BaseBootstrap).Assembly.GetTypes()
                             .Where(t => t.IsInterface && (PlatformInterfaces.Contains(t.Name) || t.Name.EndsWith("Router"))))
                {
                    // Each foreach iteration has its own `type` variable, so each lambda proxies
                    // its own interface. Every resolve creates a new proxy.
                    builder.Register(c => DispatchProxy.Create(type, typeof(Recorder))).As(type);
                }
            }
        }

        /// <summary>
        /// Fixed values, with the log folder placed under the test device's app data folder.
        /// </summary>
        private sealed class TestAppConfig : IAppConfig
        {
            public TestAppConfig(string appDataFolder) => AppDataFolder = appDataFolder;
            public string ProductVersion => "5.0.0.0";
            public string ClientReleaseDate => "2026-12-10";
            public string UpdateUrl => null;
            public bool IsAllUserContext => false;
            public string ProcessName => "workspaces";
            public string PlatformAppName => "Windows";
            public string AppDataFolder { get; }
            public string LogFolder => Path.Combine(AppDataFolder, "logs");
        }

        [Fact]
        public void EveryClassCommonRegistersResolves()
        {
            using var device = new TestDevice();
            using var bootstrap = new TestBootstrap(device);
            bootstrap.Initialize();

            var common = typeof(BaseBootstrap).Assembly;
            // Open generic definitions are skipped because they cannot be resolved without type
            // arguments. Only TypedService is kept, so keyed and named services are left out.
            var services = bootstrap.Container.ComponentRegistry.Registrations
                .Where(r => r.Activator.LimitType.Assembly == common && !r.Activator.LimitType.IsGenericTypeDefinition)
                .SelectMany(r => r.Services.OfType<TypedService>())
                .ToList();

            // Guards against an empty list, which would let the loop below pass without resolving
            // anything.
            Assert.Contains(services, s => s.ServiceType.Name == "RegistrationPresenter");
            foreach (var service in services)
            {
                // Resolving builds the whole dependency graph, so a dependency that nothing
                // registers makes Resolve throw and fails the test.
                Assert.NotNull(bootstrap.Container.Resolve(service.ServiceType));
            }
        }
    }
}
