/*
 * Reads and writes typed settings by key within a namespace; Common is the only namespace the enum
 * defines.
 */
namespace WorkSpacesClient.Common.UseCases.ExternalSettingsUseCase
{
    public enum ExternalSettingsNamespace
    {
        Common
    }

    public interface IExternalSettingsGateway
    {
        T ReadExternalSetting<T>(ExternalSettingsNamespace settingsNamespace, string key);
        void WriteExternalSetting<T>(ExternalSettingsNamespace settingsNamespace, string key, T data);
    }
}
