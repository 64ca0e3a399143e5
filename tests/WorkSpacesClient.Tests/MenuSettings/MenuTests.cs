/*
 * Drives MenuPresenter with a recording router and recording menu actions that all append to one
 * _calls list. Rendered menus are kept in order by MenuOutput. The helpers flatten the menu tree,
 * find an item by id and click it by passing its action name and handler back to the presenter. A
 * click returns the text of the most recent recorded call. The tests change state through
 * StateManager, MenuInteractor and SettingsInteractor, then check re-rendering, visibility and
 * which call each click makes.
 */
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.Services.Storage;
using WorkSpacesClient.Common.UseCases.SettingUseCase;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;
using WorkSpacesClient.Common.UseCases.MenuUseCase;
using WorkSpacesClient.Common.UseCases.MenuUseCase.MenuActions;
using Xunit;

namespace WorkSpacesClient.Tests.MenuSettings
{
    /// <summary>
    /// The last test switches the process-wide locale, so this class shares a collection with
    /// LocalizationManagerTests.
    /// </summary>
    [Collection("LocalizedStrings")]
    public class MenuTests : IDisposable
    {
        private sealed class MenuOutput : IMenuPresenterOutput
        {
            public List<MenusDto> Rendered { get; } = new List<MenusDto>();
            public void RenderMenu(MenusDto menus) => Rendered.Add(menus);
        }

        private readonly TestDevice _device = new TestDevice();
        private readonly List<Call> _calls = new List<Call>();
        private readonly MenuOutput _output = new MenuOutput();
        private readonly StateManager _stateManager = new StateManager();
        private readonly MenuInteractor _interactor;
        private readonly MenuPresenter _presenter;

        public MenuTests()
        {
            _interactor = new MenuInteractor();
            // Each action is wrapped in Lazy, so its recorder is created only when the presenter
            // first uses it. All of them write to the same _calls list.
            _presenter = new MenuPresenter(new Lazy<IMenuRouter>(Recorder.Create<IMenuRouter>(_calls)), _interactor, Settings.For(_device), _stateManager,
                Lazy<IDisconnectWorkspaceMenuAction>(), Lazy<ISendCtrlAltDeleteMenuAction>(), Lazy<IToggleFullScreenMenuAction>(),
                Lazy<IToggleFullScreenOnSelectedMonitorsMenuAction>(), Lazy<IMinimizedClientMenuAction>());
            _presenter.SetInput(_output);
        }

        public void Dispose() => _device.Dispose();

        private Lazy<T> Lazy<T>() where T : class => new Lazy<T>(() => Recorder.Create<T>(_calls));

        /// <summary>
        /// Always the latest render. Last throws if nothing has rendered yet, so InitMenuRendering
        /// must run before any lookup.
        /// </summary>
        private MenusDto Menus => _output.Rendered.Last();

        /// <summary>
        /// Depth-first, with each parent placed before its children, so nested items can be found
        /// by id too.
        /// </summary>
        private static IEnumerable<MenuDto> Flatten(IEnumerable<MenuDto> items) =>
            items.SelectMany(item => new[] { item }.Concat(Flatten(item.MenuItems)));

        /// <summary>
        /// First throws when the id is absent from the whole tree.
        /// </summary>
        private MenuDto Item(MenuIdentifier id) => Flatten(Menus.Menu).First(item => item.MenuId == id);

        private bool Visible(MenuIdentifier id) => Item(id).Visible == EnhancedBool.True;

        private string Click(MenuIdentifier id)
        {
            var item = Item(id);
            _presenter.OnMenuItemClick(new ActionContext { ActionName = item.ActionName, ActionHandler = item.ActionHandler });
            // Returns the text of the latest recorded call. If the click records nothing, this is
            // an earlier call's text, or Last throws when no call has been recorded at all.
            return _calls.Last().ToString();
        }

        /// <summary>
        /// Separators appear as "-" so their positions among the visible items can be asserted.
        /// </summary>
        private static List<string> VisibleChildren(MenuDto menu) =>
            menu.MenuItems.Where(item => item.Visible == EnhancedBool.True).Select(item => item.IsSeparator ? "-" : item.ActionName).ToList();

        [Fact]
        public void BeforeSignInTheMenuOffersSettingsAndSupportAndAClickReachesTheRouter()
        {
            _presenter.InitMenuRendering();

            // Top-level menus are compared in their Order sequence, and only the visible ones are
            // kept.
            Assert.Equal(new[] { "Settings", "Support" },
                Menus.Menu.Where(menu => menu.Visible == EnhancedBool.True).OrderBy(menu => menu.Order).Select(menu => menu.Text));
            Assert.True(Item(MenuIdentifier.SupportMenu).IsRightAligned);
            Assert.Equal(new[] { "Register", "ManageRegistrations", "-", "ProxySettings", "HardwareAcceleration", "StreamingSettings",
                "ChangeLanguage", "AutoLogUpload", "-", "Quit" }, VisibleChildren(Item(MenuIdentifier.SettingsMenu)));
            Assert.Equal("Proxy server", Item(MenuIdentifier.ProxySettings).Text);

            Assert.Equal("NavigateToProxySettingsUseCase()", Click(MenuIdentifier.ProxySettings));
            Assert.Equal("NavigateToHealthCheckUseCase()", Click(MenuIdentifier.HealthCheck));
            Assert.Equal("QuitWorkspace()", Click(MenuIdentifier.Quit));
        }

        [Fact]
        public void InSessionTheMenuFollowsTheStateAndSendsTheSessionActions()
        {
            _presenter.InitMenuRendering();
            _stateManager.UpdateAppState(WorkspaceAppState.InSession, true);

            // Two renders: the initial one and one caused by entering the session.
            Assert.Equal(2, _output.Rendered.Count);
            Assert.True(Visible(MenuIdentifier.SessionMenu) && Visible(MenuIdentifier.WorkSpaceMenu));
            Assert.False(Visible(MenuIdentifier.Register) || Visible(MenuIdentifier.ProxySettings) || Visible(MenuIdentifier.FileTransfer));
            Assert.Equal(new[] { "WorkspaceInfo" }, VisibleChildren(Item(MenuIdentifier.WorkSpaceMenu)));
            Assert.False(Visible(MenuIdentifier.FullScreenNotOnSelectedMonitors));

            _interactor.UpdateMenuVisibility(MenuIdentifier.FullScreenNotOnSelectedMonitors, true);
            _interactor.UpdateMenuVisibility(MenuIdentifier.FullScreenNotOnSelectedMonitors, true);
            _interactor.UpdateMenuVisibility(MenuIdentifier.Reboot, true);
            // Three visibility updates add only two renders.
            Assert.Equal(4, _output.Rendered.Count);
            Assert.Equal(new[] { "WorkspaceInfo", "-", "Reboot" }, VisibleChildren(Item(MenuIdentifier.WorkSpaceMenu)));

            Assert.Equal("ToggleFullScreenOnSelectedMonitorsMode()", Click(MenuIdentifier.FullScreenNotOnSelectedMonitors));
            Assert.Equal("ToggleFullScreenMode()", Click(MenuIdentifier.FullScreen));
            Assert.Equal("DisconnectWorkspace()", Click(MenuIdentifier.Disconnect));
            // The recorded text includes the ActionContext type, which shows that the click's
            // context is passed on to the router.
            Assert.Equal($"NavigateToDeviceRedirectionUseCase({typeof(ActionContext)})", Click(MenuIdentifier.DeviceRedirection));
            Assert.Equal("NavigateToRebootUseCase()", Click(MenuIdentifier.Reboot));

            // Leaving the session brings back the signed-out items.
            _stateManager.UpdateAppState(WorkspaceAppState.InSession, false);
            Assert.False(Visible(MenuIdentifier.SessionMenu));
            Assert.True(Visible(MenuIdentifier.Register));
        }

        [Fact]
        public void FileTransferShowsWhileTheSessionAllowsIt()
        {
            // The SettingsInteractor gets the same MenuInteractor, so permission changes reach the
            // rendered menu. Its storage lives in the device folder.
            var settings = new SettingsInteractor(new FileStorageProvider<ClientSettingsPersistenceEntity>(_device),
                new FileStorageProvider<DCVSessionPeripheralSettingsPersistenceEntity>(_device),
                new FileStorageProvider<DisplaySettingsPersistenceEntity>(_device), _interactor);
            _presenter.InitMenuRendering();
            _stateManager.UpdateAppState(WorkspaceAppState.InSession, true);

            settings.SetInSessionPermission(InSessionPermission.FileTransfer, true);
            Assert.True(Visible(MenuIdentifier.FileTransfer));
            Assert.Equal("FileTransferPage()", Click(MenuIdentifier.FileTransfer));

            settings.ResetInSessionPermissions();
            Assert.False(Visible(MenuIdentifier.FileTransfer));
        }

        [Fact]
        public void QuittingAPoolsSessionEndsTheSessionFirst()
        {
            _presenter.InitMenuRendering();
            // Outside a session, making EndPoolsSession visible does not change what Quit does.
            _interactor.UpdateMenuVisibility(MenuIdentifier.EndPoolsSession, true);
            Assert.Equal("QuitWorkspace()", Click(MenuIdentifier.Quit));

            _stateManager.UpdateAppState(WorkspaceAppState.InSession, true);
            Assert.True(Visible(MenuIdentifier.EndPoolsSession));
            Assert.Equal("NavigateToEndPoolsSessionUseCase(False)", Click(MenuIdentifier.EndPoolsSession));
            // In session, Quit goes through the end-pools-session route with true, while the
            // item's own click passes false.
            Assert.Equal("NavigateToEndPoolsSessionUseCase(True)", Click(MenuIdentifier.Quit));
        }

        [Fact]
        public void TheSavedLanguageIsAppliedWhenTheMenuFirstRenders()
        {
            // The locale is saved before the first render, so the first render must apply it.
            Settings.For(_device).SaveLocale("fr-FR");
            try
            {
                _presenter.InitMenuRendering();
                Assert.Equal("fr-FR", LocalizedStrings.LocalizationManager.CurrentLocale);
                Assert.Equal(LocalizedStrings.LocalizationManager["MENU_SETTINGS"], Item(MenuIdentifier.SettingsMenu).Text);
                Assert.NotEqual("Settings", Item(MenuIdentifier.SettingsMenu).Text);
            }
            finally
            {
                // The default locale is restored in finally, so a failed assertion does not leave
                // French set for other tests in the process.
                LocalizedStrings.LocalizationManager.SetLocale(LocalizationManager.DefaultLocale);
            }
            // Expects the menu text to follow the restored locale.
            Assert.Equal("Settings", Item(MenuIdentifier.SettingsMenu).Text);
        }
    }
}
