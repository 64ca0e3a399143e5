/*
 * Code-behind for a WPF user control; its constructor only loads the control's XAML-defined layout
 * via InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace WorkSpacesClient.Windows.UseCases.BaseTransitionPageUseCase
{
    /// <summary>
    /// Interaction logic for BaseTransitionPage.xaml
    /// </summary>
    public partial class BaseTransitionPage : UserControl
    {
        public BaseTransitionPage()
        {
            InitializeComponent();
        }
    }
}
