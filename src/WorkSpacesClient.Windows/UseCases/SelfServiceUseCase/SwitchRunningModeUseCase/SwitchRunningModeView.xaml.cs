/*
 * Code-behind for the switch running mode dialog; it loads the XAML and opens its hyperlinks
 * through WindowsDevice.ExecuteUrl.
 */
using System.Windows.Controls;
using System.Windows.Navigation;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.WindowsCommon.Infrastructure;

namespace WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase;
public partial class SwitchRunningModeView : UserControl
{
    public SwitchRunningModeView()
    {
        InitializeComponent();
    }
    /// <summary>
    /// Setting Handled stops the hyperlink's built-in navigation once the link has been passed on.
    /// </summary>
    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        WindowsDevice.ExecuteUrl(e.Uri.ToString());
        e.Handled = true;
    }
}
