/*
 * Code-behind of the main window: it hosts one user control at a time, registers itself with the
 * menu coordinator and takes focus back when a popup closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WorkSpacesClient.Windows.UseCases.MenuUseCase;

namespace WorkSpacesClient.Windows
{
    /// <summary>The client's main window: the menu and the page the navigation service shows.</summary>
    public partial class MainWindow : Window, IMainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        public void RegisterWindow(MenuCoordinator menuCoordinator)
        {
            menuCoordinator.RegisterWindow(this, true);
        }

        public void SetContent(UserControl userControl)
        {
            ContentHost.Content = userControl;
        }

        public void PopUpClosed()
        {
            // Activates only while the window is visible.
            if (IsVisible)
            {
                Activate();
            }
        }

        /// <summary>
        /// Scrolls a menu item into view when it gets keyboard focus, for example when moving
        /// through a long menu with the arrow keys.
        /// </summary>
        public void MenuItemSelected(object sender, KeyboardFocusChangedEventArgs e)
        {
            (sender as MenuItem)?.BringIntoView();
        }
    }
}
