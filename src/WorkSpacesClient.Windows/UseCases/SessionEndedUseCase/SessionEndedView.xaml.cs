/*
 * Code-behind for the session-ended control; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace WorkSpacesClient.Windows.UseCases.SessionEndedUseCase
{
    /// <summary>
    /// Interaction logic for SessionEndedView.xaml
    /// </summary>
    public partial class SessionEndedView : UserControl
    {
        public SessionEndedView()
        {
            InitializeComponent();
        }
    }
}
