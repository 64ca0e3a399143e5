/*
 * Code-behind for the confirmation page control; it only loads its XAML, and the text it shows
 * comes from ConfirmationPageViewModel.
 */
using System.Windows.Controls;
using WorkSpacesClient.WindowsCommon.Infrastructure;

namespace WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.IncreaseVolumeSizeUseCase;
public partial class ConfirmationPageView : UserControl
{
    public ConfirmationPageView()
    {
        InitializeComponent();
    }
}
