/*
 * Turns the interactor's menu tree into what the view shows. Each render asks MenuInteractor for
 * the tree in the current session state, fills in localized texts and a click handler for each
 * item, and passes the whole tree to the output. It renders again when the interactor raises
 * MenuChanged, when the InSession state changes, and when the localization manager reports a
 * change. A click comes back carrying the handler stored on the item, which calls either an
 * in-session menu action or a router navigation.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.MenuUseCase.MenuActions;
using WorkSpacesClient.Common.UseCases.SettingUseCase;

namespace WorkSpacesClient.Common.UseCases.MenuUseCase
{
    /// <summary>
    /// Renders the menu tree in the current language and state, again whenever either changes, and sends a click
    /// to the router or to the in-session menu action it names.
    /// </summary>
    public class MenuPresenter : PresenterBase<IMenuPresenterOutput>, IMenuPresenterInput
    {
        private readonly Lazy<IMenuRouter> _menuRouter;
        private readonly MenuInteractor _menuInteractor;
        private readonly ISettingsInteractor _settingsInteractor;
        private readonly IStateManager _stateManager;
        /// <summary>
        /// Maps each clickable id to its action. Ids without a key, such as top menus and
        /// separators, get a null handler and do nothing when clicked.
        /// </summary>
        private readonly Dictionary<MenuIdentifier, Action<ActionContext>> _handlers;

        public MenuPresenter(Lazy<IMenuRouter> menuRouter, MenuInteractor menuInteractor, ISettingsInteractor settingsInteractor,
            IStateManager stateManager,
            Lazy<IDisconnectWorkspaceMenuAction> disconnect, Lazy<ISendCtrlAltDeleteMenuAction> ctrlAltDelete,
            Lazy<IToggleFullScreenMenuAction> fullScreen, Lazy<IToggleFullScreenOnSelectedMonitorsMenuAction> selectedMonitors,
            Lazy<IMinimizedClientMenuAction> minimize)
        {
            _menuRouter = menuRouter;
            _menuInteractor = menuInteractor;
            _settingsInteractor = settingsInteractor;
            _stateManager = stateManager;
            // The lazy router and actions are read only inside the handlers, so none is resolved
            // until an item is clicked.
            _handlers = new Dictionary<MenuIdentifier, Action<ActionContext>>
            {
                [MenuIdentifier.Disconnect] = _ => disconnect.Value.DisconnectWorkspace(),
                [MenuIdentifier.SendCtrlAltDelete] = _ => ctrlAltDelete.Value.SendCtrlAltDelete(),
                [MenuIdentifier.FullScreen] = _ => fullScreen.Value.ToggleFullScreenMode(),
                [MenuIdentifier.FullScreenNotOnSelectedMonitors] = _ => selectedMonitors.Value.ToggleFullScreenOnSelectedMonitorsMode(),
                [MenuIdentifier.Minimize] = _ => minimize.Value.MinimizedClient(),
                [MenuIdentifier.DeviceRedirection] = context => _menuRouter.Value.NavigateToDeviceRedirectionUseCase(context),
                [MenuIdentifier.FileTransfer] = _ => _menuRouter.Value.FileTransferPage(),
                [MenuIdentifier.EndPoolsSession] = _ => _menuRouter.Value.NavigateToEndPoolsSessionUseCase(false),
                [MenuIdentifier.WorkspaceInfo] = _ => _menuRouter.Value.NavigateToWorkspaceInfoUseCase(),
                [MenuIdentifier.Reboot] = _ => _menuRouter.Value.NavigateToRebootUseCase(),
                [MenuIdentifier.Rebuild] = _ => _menuRouter.Value.NavigateToRebuildUseCase(),
                [MenuIdentifier.ChangeComputeType] = _ => _menuRouter.Value.ShowChangeComputeTypeDialog(),
                [MenuIdentifier.SwitchRunningMode] = _ => _menuRouter.Value.NavigateToSwitchRunningModeUseCase(),
                [MenuIdentifier.IncreaseVolumeSize] = _ => _menuRouter.Value.NavigateToIncreaseVolumeSizeUseCase(),
                [MenuIdentifier.Register] = _ => _menuRouter.Value.NavigateToRegisterUseCase(),
                [MenuIdentifier.ManageRegistrations] = _ => _menuRouter.Value.ShowRegistrationManagementDialog(),
                [MenuIdentifier.ProxySettings] = _ => _menuRouter.Value.NavigateToProxySettingsUseCase(),
                [MenuIdentifier.HardwareAcceleration] = _ => _menuRouter.Value.NavigateToHardwareAccelerationUseCase(),
                [MenuIdentifier.StreamingSettings] = _ => _menuRouter.Value.NavigateToStreamingSettingsUseCase(),
                [MenuIdentifier.ChangeLanguage] = _ => _menuRouter.Value.NavigateToChangeLanguageUseCase(),
                [MenuIdentifier.AutoLogUpload] = _ => _menuRouter.Value.NavigateToAutoLogUploadUseCase(),
                [MenuIdentifier.Quit] = _ => Quit(),
                [MenuIdentifier.HealthCheck] = _ => _menuRouter.Value.NavigateToHealthCheckUseCase(),
                [MenuIdentifier.SendFeedback] = _ => _menuRouter.Value.SendFeedback(),
                [MenuIdentifier.UserGuide] = _ => _menuRouter.Value.OpenUserGuidePage(),
                [MenuIdentifier.About] = _ => _menuRouter.Value.ShowAboutWorkspaceDialog(),
            };

            _menuInteractor.MenuChanged += (_, _) => RenderMenu();
            // Only updates to the InSession state re-render, since GetMenus depends on that state
            // and the interactor's own tables alone.
            _stateManager.StateChanged += (_, args) =>
            {
                if (args.UpdatingState == WorkspaceAppState.InSession)
                {
                    RenderMenu();
                }
            };
            LocalizedStrings.LocalizationManager.PropertyChanged += (_, _) => RenderMenu();
        }

        public void InitMenuRendering()
        {
            var savedLocale = _settingsInteractor.Locale;
            // A saved locale that is empty or already current is left alone. Otherwise it is
            // applied before the render below, so the first render uses it.
            if (!string.IsNullOrEmpty(savedLocale) && savedLocale != LocalizedStrings.LocalizationManager.CurrentLocale)
            {
                LocalizedStrings.LocalizationManager.SetLocale(savedLocale);
            }
            RenderMenu();
        }

        public void OnMenuItemClick(ActionContext context)
        {
            // A null context, or one whose handler is not an Action<ActionContext>, is logged and
            // ignored. The same context is passed on, and DeviceRedirection forwards it to the
            // router.
            Log.Info($"Menu item clicked: {context?.ActionName}");
            (context?.ActionHandler as Action<ActionContext>)?.Invoke(context);
        }

        private void Quit()
        {
            // In session with a pool resource (PrepareWorkspacePresenter shows EndPoolsSession
            // only for pools), the end-session flow runs first and is told to quit afterwards;
            // otherwise the app quits at once.
            if (IsInSession && _menuInteractor.IsVisible(MenuIdentifier.EndPoolsSession))
            {
                _menuRouter.Value.NavigateToEndPoolsSessionUseCase(true);
                return;
            }
            _menuRouter.Value.QuitWorkspace();
        }

        private bool IsInSession => _stateManager.WorkspaceAppStates[WorkspaceAppState.InSession];

        private void RenderMenu()
        {
            // Read once so the null check and the render use the same output. Changes raised
            // before an output is attached are dropped, not queued.
            var output = Output;
            if (output == null)
            {
                return;
            }

            // GetMenus returns fresh objects on each call, so filling in text and handlers here
            // changes no shared state.
            var menus = _menuInteractor.GetMenus(IsInSession);
            foreach (var menu in menus)
            {
                Localize(menu);
            }
            output.RenderMenu(new MenusDto { Menu = menus });
        }

        private void Localize(MenuDto menu)
        {
            // Separators carry no text id and keep a null Text.
            if (menu.TextId != null)
            {
                menu.Text = LocalizedStrings.LocalizationManager[menu.TextId];
            }
            menu.ActionHandler = _handlers.GetValueOrDefault(menu.MenuId);
            menu.MenuItems.ForEach(Localize);
        }
    }
}
