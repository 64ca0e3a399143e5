/*
 * Code-behind for a WPF user control whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace WorkSpacesClient.Windows.UseCases.ChangeLanguageUseCase
{
    /// <summary>
    /// Interaction logic for ChangeLanguageView.xaml
    /// </summary>
    public partial class ChangeLanguageView : UserControl
    {
        public ChangeLanguageView()
        {
            InitializeComponent();
        }
    }
}
