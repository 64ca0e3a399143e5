/*
 * Code-behind for the removal confirmation window; its constructor only loads the markup through
 * InitializeComponent.
 */
using System.Windows;

namespace WorkSpacesClient.Windows.UseCases.RegistrationManagementUseCase
{
    public partial class RemovalConfirmationView
    {
        public RemovalConfirmationView()
        {
            InitializeComponent();
        }
    }
}
