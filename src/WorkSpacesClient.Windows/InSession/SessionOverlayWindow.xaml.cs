/*
 * Code-behind for the overlay that carries the session menu: the menu collapses when the pointer
 * leaves the window, unless one of its top-level items has a submenu open.
 */
using System.Windows;

namespace WorkSpacesClient.Windows.InSession
{
    /// <summary>The small borderless window that carries the session menu over a full-screen session window.</summary>
    public partial class SessionOverlayWindow : Window
    {
        public SessionOverlayWindow()
        {
            InitializeComponent();
            MouseLeave += (sender, args) =>
            {
                // Checking for open submenus keeps the menu from collapsing while one of its
                // dropdowns is open.
                if (!FullScreenMenu.Items.OfType<System.Windows.Controls.MenuItem>().Any(item => item.IsSubmenuOpen))
                {
                    ToggleScreenMenu(false);
                }
            };
        }

        public void ToggleScreenMenu(bool show)
        {
            FullScreenMenu.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
