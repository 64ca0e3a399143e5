/*
 * Code-behind for the reconnect view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace WorkSpacesClient.Windows.UseCases.Authenticate.Reconnect;

public partial class ReconnectView : UserControl
{
    public ReconnectView()
    {
        InitializeComponent();
    }
}
