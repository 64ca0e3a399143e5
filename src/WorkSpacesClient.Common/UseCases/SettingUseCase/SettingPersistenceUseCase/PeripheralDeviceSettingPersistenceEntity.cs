/*
 * One device's redirection switch and the name of the device it uses.
 */
namespace WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase
{
    public class PeripheralDeviceSettingPersistenceEntity
    {
        public bool Enabled { get; set; }

        public string DeviceName { get; set; }
    }
}
