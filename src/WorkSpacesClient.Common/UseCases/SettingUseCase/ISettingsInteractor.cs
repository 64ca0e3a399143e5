using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;

namespace WorkSpacesClient.Common.UseCases.SettingUseCase
{
    public interface ISettingsInteractor
    {
        DCVSessionPeripheralSettingsPersistenceEntity GetPeripheralDevicesSettings();

        void SavePeripheralDevicesSettings(DCVSessionPeripheralSettingsPersistenceEntity peripheralSettings);

        ProxySettings GetProxySettings();

        bool IsWindowFullScreen { get; }

        bool IsWindowFullScreenSingleMonitor { get; }

        bool IsWindowFullScreenOnSelectedMonitors { get; }

        void SaveIsWindowFullScreen(bool isFullScreen);

        string LoadLatestOSDesktopLayout();

        void SaveLatestOSDesktopLayout(string osDesktopLayout);

        string LoadSelectedMonitors();

        void SaveSelectedMonitors(string selectedMonitors);

        void SetInSessionPermission(InSessionPermission permission, bool allowed);

        /// <summary>Withdraws every in-session permission, as when no session runs.</summary>
        void ResetInSessionPermissions();
    }
}
