namespace WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase
{
    /// <summary>The webcam and microphone redirection of DCV sessions, kept when the user asks to remember it.</summary>
    public class DCVSessionPeripheralSettingsPersistenceEntity
    {
        public bool RememberStateSettings { get; set; }

        public PeripheralDeviceSettingPersistenceEntity AudioInSettings { get; set; } =
            new PeripheralDeviceSettingPersistenceEntity { Enabled = true, DeviceName = "Microphone" };

        public PeripheralDeviceSettingPersistenceEntity VideoInSettings { get; set; } =
            new PeripheralDeviceSettingPersistenceEntity { Enabled = false, DeviceName = "" };
    }
}
