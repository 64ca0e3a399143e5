/*
 * Holds the client's settings in three persisted entities and one in-memory permission set. Client
 * and display settings are loaded on first read and then cached; each save, under that entity's
 * lock, changes the cached object and writes the whole object back, blocking on the async
 * provider. Peripheral settings have no cache: every read loads from the provider and every save
 * writes the given object. Permissions live only in memory, are logged only when the set changes,
 * and the file-transfer permission also sets the file-transfer menu item's visibility through the
 * optional menu interactor.
 */
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Services.Storage;
using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;
using WorkSpacesClient.Common.UseCases.MenuUseCase;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;

namespace WorkSpacesClient.Common.UseCases.SettingUseCase
{
    /// <summary>The user's client settings.</summary>
    public class SettingsInteractor : ISettingsInteractor
    {
        private readonly IPersistenceProvider<ClientSettingsPersistenceEntity> _clientSettingsProvider;
        /// <summary>
        /// Guards the lazy load of _clientSettings and every read-change-write save, so two saves
        /// cannot interleave and the load runs once.
        /// </summary>
        private readonly object _clientSettingsLock = new object();
        /// <summary>
        /// Null until the first read; after that it is never reloaded, so changes to the stored
        /// copy made outside this instance are not seen.
        /// </summary>
        private ClientSettingsPersistenceEntity _clientSettings;
        private readonly IPersistenceProvider<DCVSessionPeripheralSettingsPersistenceEntity> _peripheralSettingsProvider;
        /// <summary>
        /// Kept only in memory and used as its own lock; nothing here writes it to disk.
        /// </summary>
        private readonly HashSet<InSessionPermission> _inSessionPermissions = new HashSet<InSessionPermission>();
        private readonly IPersistenceProvider<DisplaySettingsPersistenceEntity> _displaySettingsProvider;
        private readonly object _displaySettingsLock = new object();
        private DisplaySettingsPersistenceEntity _displaySettings;
        /// <summary>
        /// May be null; then permission changes still update the set but touch no menu.
        /// </summary>
        private readonly MenuInteractor _menuInteractor;

        public SettingsInteractor(IPersistenceProvider<ClientSettingsPersistenceEntity> clientSettingsProvider,
            IPersistenceProvider<DCVSessionPeripheralSettingsPersistenceEntity> peripheralSettingsProvider,
            IPersistenceProvider<DisplaySettingsPersistenceEntity> displaySettingsProvider, MenuInteractor menuInteractor = null)
        {
            _menuInteractor = menuInteractor;
            _displaySettingsProvider = displaySettingsProvider;
            _clientSettingsProvider = clientSettingsProvider;
            _peripheralSettingsProvider = peripheralSettingsProvider;
        }

        /// <summary>
        /// Each display getter reads the cached display settings, loading them on first use.
        /// </summary>
        public bool IsWindowFullScreen => DisplaySettings.IsWindowFullScreen;

        public bool IsWindowFullScreenSingleMonitor => DisplaySettings.IsWindowFullScreenSingleMonitor;

        public bool IsWindowFullScreenOnSelectedMonitors => DisplaySettings.IsWindowFullScreenOnSelectedMonitors;

        /// <summary>
        /// Loads on every call with no caching; when the provider returns null, the entity's
        /// defaults apply: microphone enabled, video input off.
        /// </summary>
        public DCVSessionPeripheralSettingsPersistenceEntity GetPeripheralDevicesSettings()
        {
            return _peripheralSettingsProvider.LoadAsync().GetAwaiter().GetResult()
                ?? new DCVSessionPeripheralSettingsPersistenceEntity();
        }

        public void SavePeripheralDevicesSettings(DCVSessionPeripheralSettingsPersistenceEntity peripheralSettings)
        {
            _peripheralSettingsProvider.SaveAsync(peripheralSettings).GetAwaiter().GetResult();
        }

        public ProxySettings GetProxySettings()
        {
            // Returns a new ProxySettings with the five fields copied, so edits to the result do
            // not reach the cache until SaveProxySettings.
            var proxy = ClientSettings.ProxySettings;
            return new ProxySettings
            {
                ProxyType = proxy.ProxyType,
                ProxyAddress = proxy.ProxyAddress,
                ProxyPort = proxy.ProxyPort,
                UseTCPOnlyForWSP = proxy.UseTCPOnlyForWSP,
                UseProxyForWSPTCP = proxy.UseProxyForWSPTCP
            };
        }

        public void SaveProxySettings(ProxySettings proxySettings) => SaveClientSettings(s => s.ProxySettings = proxySettings);

        public bool IsHardwareAccelerationEnabled => ClientSettings.IsHardwareAccelerationEnabled;

        public void SaveHardwareAcceleration(bool isEnabled) => SaveClientSettings(s => s.IsHardwareAccelerationEnabled = isEnabled);

        public bool IsAutoLogUploadEnabled => ClientSettings.IsAutoLogUploadEnabled;

        public void SaveAutoLogUpload(bool isEnabled) => SaveClientSettings(s => s.IsAutoLogUploadEnabled = isEnabled);

        public bool IsHighDpiStreamingMode => ClientSettings.IsHighDpiStreamingMode;

        public void SaveHighDpiStreamingMode(bool isHighDpiStreamingMode) =>
            SaveClientSettings(s => s.IsHighDpiStreamingMode = isHighDpiStreamingMode);

        public string Locale => ClientSettings.Locale;

        public void SaveLocale(string locale) => SaveClientSettings(s => s.Locale = locale);

        private ClientSettingsPersistenceEntity ClientSettings
        {
            get
            {
                lock (_clientSettingsLock)
                {
                    // The ??= inside the lock loads at most once; a null from the provider gives
                    // defaults of System proxy type and hardware acceleration on.
                    return _clientSettings ??= _clientSettingsProvider.LoadAsync().GetAwaiter().GetResult()
                        ?? new ClientSettingsPersistenceEntity();
                }
            }
        }

        private void SaveClientSettings(Action<ClientSettingsPersistenceEntity> change)
        {
            // The ClientSettings getter takes this same lock again, which Monitor allows on one
            // thread; holding it across read, change and write keeps saves in order. The cached
            // object changes before the write, so if SaveAsync throws, later reads still show the
            // change that did not reach disk.
            lock (_clientSettingsLock)
            {
                var settings = ClientSettings;
                change(settings);
                _clientSettingsProvider.SaveAsync(settings).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Setting full screen on or off this way clears both monitor-selection flags.
        /// </summary>
        public void SaveIsWindowFullScreen(bool isFullScreen) => SaveWindowMode(isFullScreen, false, false);

        public void SaveWindowMode(bool isFullScreen, bool isFullScreenSingleMonitor, bool isFullScreenOnSelectedMonitors) =>
            SaveDisplaySettings(s =>
            {
                s.IsWindowFullScreen = isFullScreen;
                // Single-monitor is kept only with full screen and selected monitors only without
                // it. Example: (true, true, true) saves true, true, false; (false, true, true)
                // saves false, false, true.
                s.IsWindowFullScreenSingleMonitor = isFullScreen && isFullScreenSingleMonitor;
                s.IsWindowFullScreenOnSelectedMonitors = !isFullScreen && isFullScreenOnSelectedMonitors;
            });

        public string LoadLatestOSDesktopLayout() => DisplaySettings.LatestOSDesktopLayout;

        public void SaveLatestOSDesktopLayout(string osDesktopLayout) => SaveDisplaySettings(s => s.LatestOSDesktopLayout = osDesktopLayout);

        public string LoadSelectedMonitors() => DisplaySettings.SelectedMonitors;

        public void SaveSelectedMonitors(string selectedMonitors) => SaveDisplaySettings(s => s.SelectedMonitors = selectedMonitors);

        private DisplaySettingsPersistenceEntity DisplaySettings
        {
            get
            {
                lock (_displaySettingsLock)
                {
                    // Same load-once rule as ClientSettings; a null from the provider gives all
                    // three flags false and both strings null.
                    return _displaySettings ??= _displaySettingsProvider.LoadAsync().GetAwaiter().GetResult()
                        ?? new DisplaySettingsPersistenceEntity();
                }
            }
        }

        private void SaveDisplaySettings(Action<DisplaySettingsPersistenceEntity> change)
        {
            lock (_displaySettingsLock)
            {
                var settings = DisplaySettings;
                change(settings);
                _displaySettingsProvider.SaveAsync(settings).GetAwaiter().GetResult();
            }
        }

        public void SetInSessionPermission(InSessionPermission permission, bool allowed)
        {
            lock (_inSessionPermissions)
            {
                // Add and Remove return true only when the set changes, so a repeated grant or
                // withdrawing an absent permission logs nothing.
                if (allowed ? _inSessionPermissions.Add(permission) : _inSessionPermissions.Remove(permission))
                {
                    Log.Info($"In-session permission {permission} {(allowed ? "granted" : "withdrawn")}");
                }
            }
            // The file transfer menu item shows while the session allows file transfer.
            if (permission == InSessionPermission.FileTransfer)
            {
                // Runs outside the lock and on every call, even when the set did not change.
                _menuInteractor?.UpdateMenuVisibility(MenuIdentifier.FileTransfer, allowed);
            }
        }

        public void ResetInSessionPermissions()
        {
            lock (_inSessionPermissions)
            {
                _inSessionPermissions.Clear();
            }
            // Hides the file-transfer item unconditionally and, unlike SetInSessionPermission,
            // logs nothing.
            _menuInteractor?.UpdateMenuVisibility(MenuIdentifier.FileTransfer, false);
        }
    }
}
