using System.Windows;

namespace WorkSpacesClient.Windows.InSession
{
    /// <summary>The small borderless window that carries the session menu over a full-screen session window.</summary>
    public partial class SessionOverlayWindow : Window
    {
        public SessionOverlayWindow()
        {
            InitializeComponent();
        }

        public void ToggleScreenMenu(bool show)
        {
            FullScreenMenu.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
