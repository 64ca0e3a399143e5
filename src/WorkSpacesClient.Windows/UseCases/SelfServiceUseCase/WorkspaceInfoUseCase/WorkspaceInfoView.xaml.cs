/*
 * Code-behind for the workspace information control, which only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.WorkspaceInfoUseCase
{
    public partial class WorkspaceInfoView : UserControl
    {
        public WorkspaceInfoView()
        {
            InitializeComponent();
        }
    }
}
