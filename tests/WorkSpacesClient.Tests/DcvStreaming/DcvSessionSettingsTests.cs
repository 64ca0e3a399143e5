/*
 * Checks two session settings paths. The peripheral settings go through an Autofac-built
 * SettingsInteractor over file storage on a test device, with a fresh interactor for each read so
 * values come from storage. FileTransferPresenter is checked to hand its output the adapter set on
 * the ProtocolManager.
 */
using Autofac;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;
using WorkSpacesClient.Common.Services.Storage;
using WorkSpacesClient.Common.UseCases.FileTransferUseCase;
using WorkSpacesClient.Common.UseCases.SettingUseCase;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;
using WorkSpacesClient.Windows.InSession.Dcv;
using Xunit;

namespace WorkSpacesClient.Tests.DcvStreaming
{
    [Collection(DcvHost.Name)]
    public class DcvSessionSettingsTests
    {
        [Fact]
        public void PeripheralSettingsDefaultToMicrophoneOnAndPersistWhatTheUserRemembered()
        {
            using var device = new TestDevice();
            var defaults = NewInteractor(device).GetPeripheralDevicesSettings();
            // Defaults: state not remembered, microphone on, webcam off.
            Assert.Equal((false, true, false), (defaults.RememberStateSettings, defaults.AudioInSettings.Enabled, defaults.VideoInSettings.Enabled));

            defaults.RememberStateSettings = true;
            defaults.AudioInSettings.Enabled = false;
            defaults.VideoInSettings = new PeripheralDeviceSettingPersistenceEntity { Enabled = true, DeviceName = "USB camera" };
            NewInteractor(device).SavePeripheralDevicesSettings(defaults);

            // A new interactor reads back what the previous one saved, so the values come from
            // storage.
            var reread = NewInteractor(device).GetPeripheralDevicesSettings();
            Assert.Equal((true, false, true, "USB camera"),
                (reread.RememberStateSettings, reread.AudioInSettings.Enabled, reread.VideoInSettings.Enabled, reread.VideoInSettings.DeviceName));
        }

        [Fact]
        public async Task FileTransferDialogGetsTheSessionsProtocolAdapter()
        {
            var protocolManager = new ProtocolManager();
            // The constructor accepts nulls for every dependency here.
            var adapter = new WindowsDcvProtocolAdapter(null, null, null, null, null, null, null, null, null);
            protocolManager.SetProtocol(adapter);
            var presenter = new FileTransferPresenter(protocolManager);
            var output = new RecordingOutput();
            presenter.SetInput(output);

            // BeginUseCase passes the protocol manager's adapter to the output's Initialize.
            await presenter.BeginUseCase();

            Assert.Same(adapter, output.Adapter);
        }

        private static ISettingsInteractor NewInteractor(TestDevice device)
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(device).As<IDevice>();
            // The open generic registration makes FileStorageProvider<T> serve
            // IPersistenceProvider<T> for whatever T the interactor asks for.
            builder.RegisterGeneric(typeof(FileStorageProvider<>)).As(typeof(IPersistenceProvider<>));
            builder.RegisterType<SettingsInteractor>().As<ISettingsInteractor>();
            return builder.Build().Resolve<ISettingsInteractor>();
        }

        /// <summary>
        /// Keeps the adapter from Initialize for the assertion.
        /// </summary>
        private sealed class RecordingOutput : IFileTransferPresenterOutput
        {
            public IProtocolAdapter Adapter { get; private set; }

            public void Initialize(IProtocolAdapter adapter) => Adapter = adapter;
        }
    }
}
