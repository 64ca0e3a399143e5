/*
 * Main window contract: it registers with a menu coordinator, swaps the user control it shows, and
 * responds to popups closing and to focus changes on menu items.
 */
using WorkSpacesClient.Windows.UseCases.MenuUseCase;

namespace WorkSpacesClient.Windows;

public interface IMainWindow
{
    void RegisterWindow(MenuCoordinator menuCoordinator);

    void SetContent(System.Windows.Controls.UserControl userControl);

    void PopUpClosed();

    void MenuItemSelected(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e);
}
