using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.WorkspaceInfoUseCase
{
    /// <summary>Gathers what is known about the current workspace and its connection for the info dialog.</summary>
    public class WorkspaceInfoPresenter : PresenterBase<IWorkspaceInfoPresenterOutput>, IWorkspaceInfoPresenterInput
    {
        public override Task BeginUseCase()
        {
            throw new NotImplementedException();
        }
    }
}
