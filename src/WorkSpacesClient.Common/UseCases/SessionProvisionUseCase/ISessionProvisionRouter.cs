/*
 * Declares where session provisioning can navigate next: reconnect, pre-session, registration,
 * streaming a prepared resource, an error page given its context, or the session-ended page.
 */
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;

namespace WorkSpacesClient.Common.UseCases.SessionProvisionUseCase
{
    public interface ISessionProvisionRouter
    {
        void NavigateToReconnectUseCase();
        void NavigateToBeginPreSessionUseCase();
        void NavigateToRegisterUseCase();
        void NavigateToStreamingUseCase(PreparedResource resource);
        void NavigateToErrorUseCase(ErrorContextDto context);
        void NavigateToSessionEndedUseCase();
    }
}
