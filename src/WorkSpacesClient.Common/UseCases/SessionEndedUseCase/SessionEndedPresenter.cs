using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.SessionEndedUseCase
{
    /// <summary>The page shown when a streaming session has ended, saying why.</summary>
    public class SessionEndedPresenter : PresenterBase<ISessionEndedPresenterOutput>, ISessionEndedPresenterInput
    {
        private readonly ISessionEndedRouter _router;

        public SessionEndedPresenter(ISessionEndedRouter router)
        {
            _router = router;
        }

        public void SetDisconnectReason(DisconnectReason disconnectReason)
        {
            throw new NotImplementedException();
        }

        public void NavigateToBeginPreSessionUseCase()
        {
            _router.NavigateToLogin();
        }

        public void NavigateToPinPage()
        {
            throw new NotImplementedException();
        }

        public void NavigateToRegistrationUseCase()
        {
            _router.NavigateToRegistration();
        }

        public void NavigateToReconnectUseCase()
        {
            _router.NavigateToReconnect();
        }
    }
}
