/*
 * Code-behind for the error dialog view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace WorkSpacesClient.Windows.UseCases.ErrorDialogUseCase
{
    public partial class ErrorDialogView : UserControl
    {
        public ErrorDialogView()
        {
            InitializeComponent();
        }
    }
}
