/*
 * Gives the session-provision status screen a cancel button that asks the presenter to cancel.
 */
using WorkSpacesClient.Windows.UI;
using WorkSpacesClient.Windows.UseCases.BaseWorkspaceStatusUseCase;
using WorkSpacesClient.Common.UseCases.SessionProvisionUseCase;

namespace WorkSpacesClient.Windows.UseCases.PcoipSessionProvisionUseCase;

public class SessionProvisionViewModel : BaseWorkspaceStatusViewModel<ISessionProvisionPresenterInput>,
    ISessionProvisionPresenterOutput
{
    public override void SetCancelButton()
    {
        base.SetCancelButton();

        // Assigned after the base call, so this command replaces any CancelCommand the base set.
        CancelCommand = new RelayCommand(() =>
            {
                Presenter.CancelOperation();
            }
        );
    }
}
