/*
 * Code-behind for the view of the dialog shown when fullscreen is not allowed; it only loads its
 * XAML.
 */
using System.Windows.Controls;

namespace WorkSpacesClient.Windows.UseCases.ErrorDialogUseCase
{
    /// <summary>
    /// Interaction logic for TeamsFullscreenErrorDialogView.xaml
    /// </summary>
    public partial class TeamsFullscreenErrorDialogView : UserControl
    {
        public TeamsFullscreenErrorDialogView()
        {
            InitializeComponent();
        }
    }
}
