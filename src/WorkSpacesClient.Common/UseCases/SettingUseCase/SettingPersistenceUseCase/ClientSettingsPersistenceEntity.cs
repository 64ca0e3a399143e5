using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;

namespace WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase
{
    /// <summary>The settings the menu's dialogs change, as they are written to disk.</summary>
    public class ClientSettingsPersistenceEntity
    {
        public ProxySettings ProxySettings { get; set; } = new ProxySettings { ProxyType = ProxyType.System };

        public bool IsHardwareAccelerationEnabled { get; set; } = true;

        public bool IsAutoLogUploadEnabled { get; set; }

        public bool IsHighDpiStreamingMode { get; set; }

        public string Locale { get; set; }
    }
}
