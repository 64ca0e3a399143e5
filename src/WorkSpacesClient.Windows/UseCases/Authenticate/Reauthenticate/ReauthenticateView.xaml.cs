/*
 * Code-behind for the reauthentication view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace WorkSpacesClient.Windows.UseCases.Authenticate.Reauthenticate;

public partial class ReauthenticateView : UserControl
{
    public ReauthenticateView()
    {
        InitializeComponent();
    }
}
