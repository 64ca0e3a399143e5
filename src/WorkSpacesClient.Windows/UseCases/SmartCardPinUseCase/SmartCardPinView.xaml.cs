/*
 * Code-behind that copies the PIN box's SecurePassword into a bound SmartCardPinViewModel on
 * PasswordChanged, since a PasswordBox password cannot be data-bound; other DataContext types are
 * ignored.
 */
using System.Windows;
using System.Windows.Controls;

namespace WorkSpacesClient.Windows.UseCases.SmartCardPinUseCase
{
    public partial class SmartCardPinView : UserControl
    {
        public SmartCardPinView()
        {
            InitializeComponent();
        }

        private void PinBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is SmartCardPinViewModel vm)
            {
                vm.SecurePassword = PinBox.SecurePassword;
            }
        }
    }
}
