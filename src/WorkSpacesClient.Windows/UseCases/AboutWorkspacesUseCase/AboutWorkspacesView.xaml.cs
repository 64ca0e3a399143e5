using System.Windows.Controls;

namespace WorkSpacesClient.Windows.UseCases.AboutWorkspacesUseCase;

/// <summary>
/// Interaction logic for AboutWorkspacesView.xaml
/// </summary>
public partial class AboutWorkspacesView : UserControl
{
    public AboutWorkspacesView()
    {
        // Loads the XAML-defined content. Named elements are not available before this call.
        InitializeComponent();
    }
}
