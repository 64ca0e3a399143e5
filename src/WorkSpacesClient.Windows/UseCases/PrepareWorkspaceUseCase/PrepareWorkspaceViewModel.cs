/*
 * Gives the workspace-preparation status screen a cancel button; the command does nothing while no
 * presenter is set.
 */
using WorkSpacesClient.Windows.UI;
using WorkSpacesClient.Windows.UseCases.BaseWorkspaceStatusUseCase;
using WorkSpacesClient.Common.UseCases.PrepareWorkspaceUseCase;

namespace WorkSpacesClient.Windows.UseCases.PrepareWorkspaceUseCase;

public class PrepareWorkspaceViewModel :
    BaseWorkspaceStatusViewModel<IPrepareWorkspacePresenterInput>,
    IPrepareWorkspacePresenterOutput
{
    public override void SetCancelButton()
    {
        base.SetCancelButton();

        // Assigned after the base call, so it replaces the base command; the null-conditional call
        // means a click before a presenter is attached has no effect.
        CancelCommand = new RelayCommand(() =>
            {
                Presenter?.CancelOperation();
            }
        );
    }
}
