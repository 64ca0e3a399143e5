using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;

namespace WorkSpacesClient.Common.UseCases.SettingUseCase
{
    /// <summary>The user's client settings.</summary>
    public class SettingsInteractor : ISettingsInteractor
    {
        public bool IsWindowFullScreen => throw new NotImplementedException();

        public bool IsWindowFullScreenSingleMonitor => throw new NotImplementedException();

        public bool IsWindowFullScreenOnSelectedMonitors => throw new NotImplementedException();

        public DCVSessionPeripheralSettingsPersistenceEntity GetPeripheralDevicesSettings()
        {
            throw new NotImplementedException();
        }

        public void SavePeripheralDevicesSettings(DCVSessionPeripheralSettingsPersistenceEntity peripheralSettings)
        {
            throw new NotImplementedException();
        }

        public ProxySettings GetProxySettings()
        {
            throw new NotImplementedException();
        }

        public void SaveIsWindowFullScreen(bool isFullScreen)
        {
            throw new NotImplementedException();
        }

        public string LoadLatestOSDesktopLayout()
        {
            throw new NotImplementedException();
        }

        public void SaveLatestOSDesktopLayout(string osDesktopLayout)
        {
            throw new NotImplementedException();
        }

        public string LoadSelectedMonitors()
        {
            throw new NotImplementedException();
        }

        public void SaveSelectedMonitors(string selectedMonitors)
        {
            throw new NotImplementedException();
        }

        public void SetInSessionPermission(InSessionPermission permission, bool allowed)
        {
            throw new NotImplementedException();
        }

        public void ResetInSessionPermissions()
        {
            throw new NotImplementedException();
        }
    }
}
