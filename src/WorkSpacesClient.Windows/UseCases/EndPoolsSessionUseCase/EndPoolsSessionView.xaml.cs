/*
 * Code-behind for the end-session dialog view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace WorkSpacesClient.Windows.UseCases.EndPoolsSessionUseCase
{
    public partial class EndPoolsSessionView : UserControl
    {
        public EndPoolsSessionView()
        {
            InitializeComponent();
        }
    }
}
