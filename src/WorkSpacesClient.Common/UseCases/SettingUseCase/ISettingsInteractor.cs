using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;

namespace WorkSpacesClient.Common.UseCases.SettingUseCase
{
    public interface ISettingsInteractor
    {
        DCVSessionPeripheralSettingsPersistenceEntity GetPeripheralDevicesSettings();

        void SavePeripheralDevicesSettings(DCVSessionPeripheralSettingsPersistenceEntity peripheralSettings);

        ProxySettings GetProxySettings();

        void SaveProxySettings(ProxySettings proxySettings);

        bool IsHardwareAccelerationEnabled { get; }

        void SaveHardwareAcceleration(bool isEnabled);

        bool IsAutoLogUploadEnabled { get; }

        void SaveAutoLogUpload(bool isEnabled);

        bool IsHighDpiStreamingMode { get; }

        void SaveHighDpiStreamingMode(bool isHighDpiStreamingMode);

        /// <summary>The language the user chose, or null when none was chosen.</summary>
        string Locale { get; }

        void SaveLocale(string locale);

        bool IsWindowFullScreen { get; }

        bool IsWindowFullScreenSingleMonitor { get; }

        bool IsWindowFullScreenOnSelectedMonitors { get; }

        void SaveIsWindowFullScreen(bool isFullScreen);

        /// <summary>Saves the session windows' mode: windowed (all false), full screen, or full screen on the selected monitors.</summary>
        void SaveWindowMode(bool isFullScreen, bool isFullScreenSingleMonitor, bool isFullScreenOnSelectedMonitors);

        string LoadLatestOSDesktopLayout();

        void SaveLatestOSDesktopLayout(string osDesktopLayout);

        string LoadSelectedMonitors();

        void SaveSelectedMonitors(string selectedMonitors);

        void SetInSessionPermission(InSessionPermission permission, bool allowed);

        /// <summary>Withdraws every in-session permission, as when no session runs.</summary>
        void ResetInSessionPermissions();
    }
}
