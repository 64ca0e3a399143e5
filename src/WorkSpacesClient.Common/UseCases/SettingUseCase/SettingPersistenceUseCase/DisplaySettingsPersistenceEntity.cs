namespace WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase
{
    /// <summary>The session windows' mode and the monitor selection, as they are written to disk.</summary>
    public class DisplaySettingsPersistenceEntity
    {
        public bool IsWindowFullScreen { get; set; }

        public bool IsWindowFullScreenSingleMonitor { get; set; }

        public bool IsWindowFullScreenOnSelectedMonitors { get; set; }

        public string LatestOSDesktopLayout { get; set; }

        public string SelectedMonitors { get; set; }
    }
}
