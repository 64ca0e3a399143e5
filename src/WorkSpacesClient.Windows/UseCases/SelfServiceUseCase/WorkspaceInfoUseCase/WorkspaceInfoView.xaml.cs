using System.Windows;
using System.Windows.Controls;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.WorkspaceInfoUseCase;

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
