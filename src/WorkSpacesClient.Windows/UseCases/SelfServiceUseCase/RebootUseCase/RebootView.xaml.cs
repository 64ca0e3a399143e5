/*
 * Code-behind for the reboot dialog that only loads its XAML.
 */
using System.Windows.Controls;

namespace WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.RebootUseCase;
public partial class RebootView : UserControl
{
    public RebootView()
    {
        InitializeComponent();
    }
}
