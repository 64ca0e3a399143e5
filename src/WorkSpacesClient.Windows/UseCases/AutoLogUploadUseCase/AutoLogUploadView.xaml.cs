using System.Windows.Controls;

namespace WorkSpacesClient.Windows.UseCases.AutoLogUploadUseCase;

/// <summary>
/// Interaction logic for AutoLogUploadView.xaml
/// </summary>
public partial class AutoLogUploadView : UserControl
{
    public AutoLogUploadView()
    {
        // Loads the XAML markup; named elements stay null until this runs.
        InitializeComponent();
    }
}
