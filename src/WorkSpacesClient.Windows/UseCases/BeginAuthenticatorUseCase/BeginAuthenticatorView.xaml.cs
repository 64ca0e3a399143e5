/*
 * Code-behind for a WPF user control that only loads its XAML layout in the constructor through
 * InitializeComponent.
 */
using System.Windows.Controls;
using WorkSpacesClient.Windows.UseCases.BaseTransitionPageUseCase;

namespace WorkSpacesClient.Windows.UseCases.BeginAuthenticatorUseCase
{
    /// <summary>
    /// Interaction logic for BeginAuthenticatorView.xaml
    /// </summary>
    public partial class BeginAuthenticatorView : UserControl
    {
        public BeginAuthenticatorView()
        {
            InitializeComponent();
        }
    }
}
