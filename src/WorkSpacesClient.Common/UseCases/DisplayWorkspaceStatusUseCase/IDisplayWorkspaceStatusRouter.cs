/*
 * Where the workspace status page can go: the pre-session start, workspace preparation once the
 * workspace is available, reconnect, registration, or the error page with a context.
 */
using WorkSpacesClient.Common.UseCases.ErrorUseCase;

namespace WorkSpacesClient.Common.UseCases.DisplayWorkspaceStatusUseCase
{
    public interface IDisplayWorkspaceStatusRouter
    {
        void NavigateToBeginPreSessionUseCase();
        void NavigateToPrepareWorkspaceUseCase();
        void NavigateToReconnectUseCase();
        void NavigateToRegistrationUseCase();
        void NavigateToErrorUseCase(ErrorContextDto context);
    }
}
