/*
 * Code-behind for a window whose layout comes entirely from its markup; it adds no behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace WorkSpacesClient.Windows.UseCases.RegistrationManagementUseCase
{
    public partial class CloseDialogWithouSavingView : Window
    {
        public CloseDialogWithouSavingView()
        {
            InitializeComponent();
        }
    }
}
