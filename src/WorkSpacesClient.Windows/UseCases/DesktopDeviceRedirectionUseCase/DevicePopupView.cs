/*
 * Code-behind for a WPF user control; its constructor only loads the control's XAML-defined
 * content through InitializeComponent.
 */
using System.Windows.Controls;

namespace WorkSpacesClient.Windows.UseCases.DesktopDeviceRedirectionUseCase
{
    /// <summary>
    /// Interaction logic for DevicePopupView.xaml
    /// </summary>
    public partial class DevicePopupView : UserControl
    {
        public DevicePopupView()
        {
            InitializeComponent();
        }
    }
}
