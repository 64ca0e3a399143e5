/*
 * Code-behind for the Homerun view; it only loads its XAML content.
 */
using System.Windows.Controls;

namespace WorkSpacesClient.Windows.UseCases.HighlanderHomerunUseCase
{
    public partial class HomerunView : UserControl
    {
        public HomerunView()
        {
            InitializeComponent();
        }
    }
}
