/*
 * Keeps a list of registered WPF windows and rebuilds their menus from a MenusDto tree whenever
 * the presenter calls RenderMenu. RegisterWindow and UnregisterWindow change the list under a
 * lock, and registering can also ask the presenter to start rendering. RenderMenu moves the work
 * onto the UI dispatcher. There it finds each window's top-level Menu controls, clears them and
 * fills them with MenuItems built recursively from the DTOs. Only visible DTOs become items, and
 * clicking an item that has an action handler sends an ActionContext back to the presenter.
 */
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.UseCases.MenuUseCase;
using WorkSpacesClient.Windows.InSession;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace WorkSpacesClient.Windows.UseCases.MenuUseCase;

public class MenuCoordinator : IMenuPresenterOutput
{
    private IMenuPresenterInput _menuPresenterInput;
    private List<Window> _windows;
    /// <summary>
    /// Guards additions to and removals from _windows, since registration may come from threads
    /// other than the one that renders.
    /// </summary>
    private object syncObject = new object();
    private IMainWindow _mainWindow;

    public MenuCoordinator(IMenuPresenterInput menuPresenterInput, IMainWindow mainWindow)
    {
        _windows = new List<Window>();
        _menuPresenterInput = menuPresenterInput;
        _mainWindow = mainWindow;
    }

    /// <summary>
    /// The presenter call runs outside the lock, so a render it triggers never waits on the lock
    /// held for the add.
    /// </summary>
    public void RegisterWindow(Window window, bool initMenuRendering)
    {
        lock (syncObject)
        {
            _windows.Add(window);
        }

        if (initMenuRendering)
        {
            _menuPresenterInput.InitMenuRendering();
        }
    }

    public void UnregisterWindow(Window window)
    {
        lock (syncObject)
        {
            // Unregistering a window that was never registered changes nothing.
            if (_windows.Contains(window))
            {
                _windows.Remove(window);
            }
        }
    }

    public void RenderMenu(MenusDto menus)
    {
        //this method can be invoked even after the app shutdown was called, so
        //need to wrap with try catch for robustness.
        try
        {
            // WPF controls may only be touched on their dispatcher thread, and Invoke blocks until
            // the rebuild finishes. When Application.Current or its Dispatcher is null, the call
            // is skipped without an error.
            Application.Current?.Dispatcher?.Invoke(() => { SetWindowsMenusDto(menus); });
        }
        catch (TaskCanceledException)
        {
            Log.Debug($"{nameof(RenderMenu)} Task Cancelled (shutdown)");
        }
    }

    private void SetWindowsMenusDto(MenusDto menus)
    {
        try
        {
            // Iterating a ToList snapshot means a window registered or removed during the rebuild
            // does not break the loop with a collection-modified exception.
            foreach (Window window in _windows.ToList())
            {
                foreach (Menu mainMenu in GetTopMenus(window))
                {
                    SetMenusDto(menus, mainMenu, true);
                }
            }
        }
        catch (TaskCanceledException)
        {
            Log.Debug($"{nameof(SetWindowsMenusDto)} Task Cancelled (shutdown)");
        }
        catch (Exception e)
        {
            Log.Warning($"{nameof(SetWindowsMenusDto)} Failed due to exception: {e.Message}, {e.StackTrace}");
            // After logging, the exception is rethrown through Dispatcher.Invoke, and RenderMenu
            // only catches TaskCanceledException, so the caller sees it.
            throw;
        }
    }

    /// <summary>
    /// A SessionWindow gives its session panel plus, when an overlay exists, the full-screen menu.
    /// A MainWindow gives its main panel, and any other window gives none and is left untouched.
    /// </summary>
    private List<Menu> GetTopMenus(Window window)
    {
        List<Menu> menus = new List<Menu>();
        if (window is SessionWindow sessionWindow)
        {
            menus.Add(sessionWindow.SessionMenuPanel);
            if (sessionWindow.overlayWindow != null)
            {
                menus.Add(sessionWindow.overlayWindow.FullScreenMenu);
            }
        }
        else if (window is MainWindow mainWindow)
        {
            menus.Add(mainWindow.MainMenuPanel);
        }

        return menus;
    }

    private void SetMenusDto(
        MenusDto menus,
        Menu topMenu, bool clearExistingMenu)
    {
        // Clearing first makes each render replace the menu rather than append to it; the only
        // caller passes true.
        if (clearExistingMenu)
        {
            topMenu.Items.Clear();
        }

        List<MenuDto> parentMenuItems = menus.Menu;

        CreateParentMenus(parentMenuItems, topMenu);
    }

    private void CreateParentMenus(List<MenuDto> parentMenus, Menu topMenu)
    {
        // Sorts the DTO's own list in place, so Order values 3, 1, 2 are added as 1, 2, 3. Child
        // items are not sorted and keep their DTO order.
        parentMenus.Sort((x, y) => x.Order.CompareTo(y.Order));
        foreach (MenuDto item in parentMenus)
        {
            MenuItem createdMenuItem = CreateMenuItem(item);
            // recursively create all child items in a give menu dto item
            CreateMenuChildren(item, createdMenuItem);

            if (createdMenuItem != null)
            {
                createdMenuItem.PreviewGotKeyboardFocus += _mainWindow.MenuItemSelected;
                createdMenuItem.PreviewGotKeyboardFocus -= (sender, args) => { };

                // The automation name comes from Text, even when the visible header fell back to
                // TextId.
                createdMenuItem.SetValue(AutomationProperties.NameProperty, item.Text);
                topMenu.Items.Add(createdMenuItem);
            }
        }
    }

    /// <summary>
    /// Returns null when there is no item to fill or no children; otherwise it returns the same
    /// item it was given. Both callers ignore the result.
    /// </summary>
    private MenuItem? CreateMenuChildren(MenuDto menuDto, MenuItem menuItem)
    {
        if (menuItem is null || menuDto.MenuItems.Count == 0)
        {
            return null;
        }

        foreach (MenuDto childItem in menuDto.MenuItems)
        {
            // A separator is added only when it is visible. An invisible separator goes to the
            // else branch, where CreateMenuItem returns null, so nothing is added.
            if (childItem.IsSeparator && childItem.Visible == EnhancedBool.True)
            {
                menuItem.Items.Add(new Separator());
            }
            else
            {
                MenuItem? childMenuItem = CreateMenuItem(childItem);
                if (childMenuItem != null)
                {
                    menuItem.Items.Add(childMenuItem);
                    // Recurses only into children that produced an item, so the subtree under an
                    // invisible child is dropped.
                    CreateMenuChildren(childItem, childMenuItem);
                }
            }
        }

        return menuItem;
    }

    private MenuItem? CreateMenuItem(MenuDto menuDto)
    {
        MenuItem? menuItem = null;
        if (menuDto.Visible == EnhancedBool.True)
        {
            // Falls back to TextId when Text is null; an empty Text is still used as it is.
            menuItem = new MenuItem { Header = menuDto.Text ?? menuDto.TextId };
            menuItem.SetValue(AutomationProperties.AutomationIdProperty, menuDto.MenuId.ToString());
            // Each item gets its own new style object from CreateMenuItemStyle.
            menuItem.Style = CreateMenuItemStyle();
            if (menuDto.IsRightAligned)
            {
                // Sets the attached Dock property to Right, which a DockPanel host uses to place
                // the item at the right edge.
                DockPanel.SetDock(menuItem, Dock.Right);
            }

            if (!string.IsNullOrEmpty(menuDto.Icon))
            {
                try
                {
                    var uri = new Uri(menuDto.Icon, UriKind.RelativeOrAbsolute);
                    var bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.UriSource = uri;
                    // Decodes the image at 18 pixels high, with the width scaled to keep the
                    // aspect ratio.
                    bitmapImage.DecodePixelHeight = 18; //pixel height of the image
                    bitmapImage.EndInit();

                    var image = new Image { Source = bitmapImage };

                    menuItem.Icon = image;
                    // With an icon, the text moves into the tooltip and the header is cleared, so
                    // only the image shows.
                    menuItem.ToolTip = menuItem.Header;
                    menuItem.Header = null;
                }
                catch (Exception)
                {
                    // These lines run before the header swap, so when loading fails the item keeps
                    // its text header and has no icon.
                    Log.Warning("Unable to load the Settings menu icon. You may want to reinstall the client.");
                }
            }

            if (menuDto.ActionHandler != null)
            {
                // The handler captures menuDto and builds a new ActionContext on each click.
                menuItem.Click += (sender, e) =>
                {
                    ActionContext context = new ActionContext
                    {
                        ActionName = menuDto.ActionName,
                        ActionHandler = menuDto.ActionHandler
                    };
                    _menuPresenterInput.OnMenuItemClick(context);
                };
            }

            // Only EnhancedBool.True enables the item; any other value leaves it visible but
            // disabled.
            menuItem.IsEnabled = menuDto.Enabled == EnhancedBool.True;
        }

        return menuItem;
    }

    /// <summary>
    /// Builds a style with a trigger that sets Opacity to 1.0 while the item is highlighted.
    /// </summary>
    private static Style CreateMenuItemStyle()
    {
        var style = new Style(typeof(MenuItem));

        var trigger = new Trigger
        {
            Property = MenuItem.IsHighlightedProperty,
            Value = true
        };

        trigger.Setters.Add(new Setter(MenuItem.OpacityProperty, 1.0));

        style.Triggers.Add(trigger);
        return style;
    }
}
