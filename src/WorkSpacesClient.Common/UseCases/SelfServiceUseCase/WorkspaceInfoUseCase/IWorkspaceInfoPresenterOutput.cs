/*
 * Declares the calls that show a WorkspaceInfoDto, show a localized error without retry, and
 * close.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.WorkspaceInfoUseCase
{
    public interface IWorkspaceInfoPresenterOutput : IPresenterOutputBase
    {
        void SetWorkspaceInfo(WorkspaceInfoDto wsInfoDto);
        void ShowErrorWithoutRetry(string localizedMessage);
        void Close();
    }
}
