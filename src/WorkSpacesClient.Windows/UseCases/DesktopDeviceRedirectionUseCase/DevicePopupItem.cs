/*
 * Code-behind for a WPF user control; its constructor only loads the control's XAML-defined
 * content through InitializeComponent.
 */
using System.Windows.Controls;
namespace WorkSpacesClient.Windows.UseCases.DesktopDeviceRedirectionUseCase
{
    /// <summary>
    /// Interaction logic for DevicePopupItem.xaml
    /// </summary>
    public partial class DevicePopupItem : UserControl
    {

        public DevicePopupItem()
        {
            InitializeComponent();
        }
    }
}
