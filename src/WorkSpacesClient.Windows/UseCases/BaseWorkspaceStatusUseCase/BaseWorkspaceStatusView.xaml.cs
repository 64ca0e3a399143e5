/*
 * Code-behind for a WPF user control with no logic of its own; the constructor just loads its XAML
 * layout.
 */
using System.Windows;
using System.Windows.Controls;
using WorkSpacesClient.Windows.Infrastructure;

namespace WorkSpacesClient.Windows.UseCases.BaseWorkspaceStatusUseCase
{
    /// <summary>
    /// Interaction logic for BaseWorkspaceStatusView.xaml
    /// </summary>
    public partial class BaseWorkspaceStatusView : UserControl
    {
        public BaseWorkspaceStatusView()
        {
            InitializeComponent();
        }
    }
}
