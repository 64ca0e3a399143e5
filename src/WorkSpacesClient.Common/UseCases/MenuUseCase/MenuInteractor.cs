/*
 * Holds the fixed menu layout as a flat table of entries, plus two override tables, one for
 * visibility and one for text ids, all guarded by one lock. UpdateMenuVisibility and
 * UpdateMenuText change an item and raise MenuChanged only when the stored value really changes.
 * Listeners then call GetMenus, which builds a fresh MenuDto tree for the in-session or
 * out-of-session view: it follows table order, filters by scope and visibility, and tidies
 * separators so none starts, ends or repeats within a menu.
 */
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Common.UseCases.MenuUseCase
{
    /// <summary>Keeps the menu tree and the visibility and enabled state of its items.</summary>
    public class MenuInteractor
    {
        private enum Scope
        {
            Always,
            InSession,
            OutOfSession
        }

        /// <summary>
        /// A null Parent marks a top menu. Because Entry is a record it compares by value, so the
        /// identical separator rows under one menu are equal to each other.
        /// </summary>
        private sealed record Entry(MenuIdentifier Id, MenuIdentifier? Parent, string TextId, Scope Scope = Scope.Always,
            bool VisibleByDefault = true, bool IsRightAligned = false, string Icon = null);

        private const MenuIdentifier Separator = MenuIdentifier.Separator;

        /// <summary>
        /// Table order is display order: it fixes each MenuDto.Order, the order of children within
        /// a menu and the order of the top menus. Every Parent must name an Id present here, or the
        /// parent lookup in GetMenus throws.
        /// </summary>
        private static readonly Entry[] Entries =
        {
            new(MenuIdentifier.SessionMenu, null, "MENU_SESSION", Scope.InSession),
            new(MenuIdentifier.Disconnect, MenuIdentifier.SessionMenu, "MENU_DISCONNECT"),
            new(MenuIdentifier.SendCtrlAltDelete, MenuIdentifier.SessionMenu, "MENU_SEND_CTRL_ALT_DEL"),
            new(Separator, MenuIdentifier.SessionMenu, null),
            new(MenuIdentifier.FullScreen, MenuIdentifier.SessionMenu, "MENU_FULL_SCREEN"),
            new(MenuIdentifier.FullScreenNotOnSelectedMonitors, MenuIdentifier.SessionMenu, "MENU_FULL_SCREEN_SELECTED_MONITORS", VisibleByDefault: false),
            new(MenuIdentifier.Minimize, MenuIdentifier.SessionMenu, "MENU_MINIMIZE"),
            new(Separator, MenuIdentifier.SessionMenu, null),
            new(MenuIdentifier.DeviceRedirection, MenuIdentifier.SessionMenu, "DEVICE_REDIRECT_DIALOG_TITLE"),
            new(MenuIdentifier.FileTransfer, MenuIdentifier.SessionMenu, "FILE_TRANSFER_TITLE", VisibleByDefault: false),
            new(Separator, MenuIdentifier.SessionMenu, null),
            new(MenuIdentifier.EndPoolsSession, MenuIdentifier.SessionMenu, "END_SESSION", VisibleByDefault: false),

            new(MenuIdentifier.WorkSpaceMenu, null, "MENU_WORKSPACE", Scope.InSession),
            new(MenuIdentifier.WorkspaceInfo, MenuIdentifier.WorkSpaceMenu, "WORKSPACE_INFO"),
            new(Separator, MenuIdentifier.WorkSpaceMenu, null),
            new(MenuIdentifier.Reboot, MenuIdentifier.WorkSpaceMenu, "REBOOT_WORKSPACE", VisibleByDefault: false),
            new(MenuIdentifier.Rebuild, MenuIdentifier.WorkSpaceMenu, "REBUILD_WORKSPACE", VisibleByDefault: false),
            new(MenuIdentifier.ChangeComputeType, MenuIdentifier.WorkSpaceMenu, "CHANGE_COMPUTE_TYPE_DIALOG_TITLE", VisibleByDefault: false),
            new(MenuIdentifier.SwitchRunningMode, MenuIdentifier.WorkSpaceMenu, "SWITCH_RUNNING_MODE_DIALOG_TITLE", VisibleByDefault: false),
            new(MenuIdentifier.IncreaseVolumeSize, MenuIdentifier.WorkSpaceMenu, "INCREASE_VOLUME_SIZE_DIALOG_TITLE", VisibleByDefault: false),

            new(MenuIdentifier.SettingsMenu, null, "MENU_SETTINGS"),
            new(MenuIdentifier.Register, MenuIdentifier.SettingsMenu, "CHANGE_REGISTRATION_CODE", Scope.OutOfSession),
            new(MenuIdentifier.ManageRegistrations, MenuIdentifier.SettingsMenu, "REGISTRATION_MANAGEMENT_DIALOG_TITLE", Scope.OutOfSession),
            new(Separator, MenuIdentifier.SettingsMenu, null),
            new(MenuIdentifier.ProxySettings, MenuIdentifier.SettingsMenu, "PROXY_DIALOG_TITLE", Scope.OutOfSession),
            new(MenuIdentifier.HardwareAcceleration, MenuIdentifier.SettingsMenu, "HARDWARE_ACCELERATION_DIALOG_TITLE"),
            new(MenuIdentifier.StreamingSettings, MenuIdentifier.SettingsMenu, "STREAMING_SETTINGS_DIALOG_TITLE"),
            new(MenuIdentifier.ChangeLanguage, MenuIdentifier.SettingsMenu, "CHANGE_LANGUAGE_DIALOG_TITLE"),
            new(MenuIdentifier.AutoLogUpload, MenuIdentifier.SettingsMenu, "AUTO_LOG_UPLOAD_DIALOG_TITLE"),
            new(Separator, MenuIdentifier.SettingsMenu, null),
            new(MenuIdentifier.Quit, MenuIdentifier.SettingsMenu, "MENU_QUIT"),

            new(MenuIdentifier.SupportMenu, null, "MENU_SUPPORT", IsRightAligned: true, Icon: "pack://application:,,,/Assets/icon/Info.png"),
            new(MenuIdentifier.HealthCheck, MenuIdentifier.SupportMenu, "NETWORK_DIALOG"),
            new(MenuIdentifier.SendFeedback, MenuIdentifier.SupportMenu, "MENU_SEND_FEEDBACK"),
            new(MenuIdentifier.UserGuide, MenuIdentifier.SupportMenu, "MENU_USER_GUIDE"),
            new(Separator, MenuIdentifier.SupportMenu, null),
            new(MenuIdentifier.About, MenuIdentifier.SupportMenu, "ABOUT_WORKSPACE_DIALOG_TITLE"),
        };

        /// <summary>
        /// Visibility overrides set through UpdateMenuVisibility; an id missing here falls back to
        /// its entry's VisibleByDefault.
        /// </summary>
        private readonly Dictionary<MenuIdentifier, bool> _visibility = new Dictionary<MenuIdentifier, bool>();
        /// <summary>
        /// Text id overrides from UpdateMenuText, read by GetMenus in place of the entry's own
        /// TextId.
        /// </summary>
        private readonly Dictionary<MenuIdentifier, string> _textIds = new Dictionary<MenuIdentifier, string>();
        private readonly object _lock = new object();

        public event EventHandler MenuChanged;

        public void UpdateMenuVisibility(MenuIdentifier menuId, bool isVisible)
        {
            lock (_lock)
            {
                // Compares against the effective value, override or default, so setting an item to
                // its default with no override stores nothing and raises no event. The nested lock
                // taken in IsVisible is fine because C# locks are reentrant.
                if (IsVisible(menuId) == isVisible)
                {
                    return;
                }
                _visibility[menuId] = isVisible;
            }

            Log.Debug($"Menu {menuId} visible: {isVisible}");
            // Raised after the lock is released, on the caller's thread, so handlers that call
            // back into GetMenus do not run while holding it.
            MenuChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Gives an item another text (the full-screen items read "Exit full screen" in full screen).</summary>
        public void UpdateMenuText(MenuIdentifier menuId, string textId)
        {
            lock (_lock)
            {
                // Unlike visibility, this compares only with the stored override. The first call
                // with an entry's own default text id still stores it and raises MenuChanged,
                // while null with no override returns here. A stored null is later returned as is
                // by GetMenus, not replaced by the entry's TextId.
                if (_textIds.GetValueOrDefault(menuId) == textId)
                {
                    return;
                }
                _textIds[menuId] = textId;
            }

            MenuChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool IsVisible(MenuIdentifier menuId)
        {
            lock (_lock)
            {
                return _visibility.TryGetValue(menuId, out var visible)
                    ? visible
                    : Entries.FirstOrDefault(entry => entry.Id == menuId)?.VisibleByDefault ?? false;
            }
        }

        /// <summary>The menu tree in or out of session; texts and handlers are left to the presenter.</summary>
        public List<MenuDto> GetMenus(bool inSession)
        {
            var order = 0;
            Dictionary<object, MenuDto> items;
            lock (_lock)
            {
                // ReferenceEqualityComparer keeps the equal separator records as distinct keys;
                // record equality would make ToDictionary throw on the duplicates. ToDictionary
                // walks Entries in order, so Order runs 1, 2, 3 down the table.
                items = Entries.ToDictionary(entry => entry, entry => new MenuDto
                {
                    Order = ++order,
                    TextId = _textIds.GetValueOrDefault(entry.Id, entry.TextId),
                    Icon = entry.Icon,
                    ActionName = entry.Id.ToString(),
                    MenuId = entry.Id,
                    IsSeparator = entry.Id == Separator,
                    IsRightAligned = entry.IsRightAligned,
                    Enabled = EnhancedBool.True,
                    Visible = ToEnhancedBool(IsInScope(entry.Scope, inSession) && (entry.Id == Separator || IsVisible(entry.Id)))
                }, ReferenceEqualityComparer.Instance);
            }

            // Built outside the lock because only the new MenuDto objects are touched. First finds
            // the parent by Id, so parent ids must be unique in the table.
            foreach (var entry in Entries.Where(entry => entry.Parent != null))
            {
                items[Entries.First(parent => parent.Id == entry.Parent)].MenuItems.Add(items[entry]);
            }

            var menus = Entries.Where(entry => entry.Parent == null).Select(entry => items[entry]).ToList();
            menus.ForEach(HideSurplusSeparators);
            return menus;
        }

        /// <summary>
        /// Walks the visible children in order. A separator is hidden if it comes before any
        /// visible item or directly follows a kept separator. A kept separator is held as pending
        /// until an item follows it, and is hidden if none does. Example: in session, Register and
        /// ManageRegistrations are out of scope, so the Settings menu's first separator precedes
        /// every visible item and is hidden.
        /// </summary>
        private static void HideSurplusSeparators(MenuDto menu)
        {
            MenuDto pending = null;
            var afterItem = false;
            foreach (var item in menu.MenuItems.Where(item => item.Visible == EnhancedBool.True))
            {
                if (!item.IsSeparator)
                {
                    afterItem = true;
                    pending = null;
                }
                else if (!afterItem || pending != null)
                {
                    item.Visible = EnhancedBool.False;
                }
                else
                {
                    pending = item;
                }
            }

            if (pending != null)
            {
                pending.Visible = EnhancedBool.False;
            }
        }

        private static bool IsInScope(Scope scope, bool inSession) =>
            scope == Scope.Always || (scope == Scope.InSession) == inSession;

        private static EnhancedBool ToEnhancedBool(bool value) => value ? EnhancedBool.True : EnhancedBool.False;
    }
}
