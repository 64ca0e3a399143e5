/*
 * Declares four navigation requests a status page's view can make: start the pre-session, open the
 * PIN page, go to registration, or reconnect.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.BaseWorkspaceStatusUseCase
{
    /// <summary>The links every workspace status page offers.</summary>
    public interface IBaseWorkspaceStatusPresenterInput : IPresenterInputBase
    {
        void NavigateToBeginPreSessionUseCase();
        void NavigateToPinPage();
        void NavigateToRegistrationUseCase();
        void NavigateToReconnectUseCase();
    }
}
