/*
 * Code-behind for the monitors window; its constructor only loads the XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace WorkSpacesClient.Windows.WindowManager
{
    /// <summary>
    /// Interaction logic for MonitorsWindow.xaml
    /// </summary>
    public partial class MonitorsWindow : System.Windows.Window
    {
        public MonitorsWindow()
        {
            InitializeComponent();
        }

    }
}
