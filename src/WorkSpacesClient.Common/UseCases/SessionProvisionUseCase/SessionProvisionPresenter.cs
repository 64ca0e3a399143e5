using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.SessionProvisionUseCase
{
    /// <summary>Negotiates the PCoIP session of an allocated workspace, then starts streaming.</summary>
    public class SessionProvisionPresenter : PresenterBase<ISessionProvisionPresenterOutput>, ISessionProvisionPresenterInput
    {
        private readonly ISessionProvisionRouter _router;

        public SessionProvisionPresenter(ISessionProvisionRouter router)
        {
            _router = router;
        }

        public void Initialise(PcoipAllocatedResource pcoipAllocatedResource)
        {
            throw new NotImplementedException();
        }

        public void CancelOperation()
        {
            throw new NotImplementedException();
        }

        public void NavigateToBeginPreSessionUseCase()
        {
            _router.NavigateToBeginPreSessionUseCase();
        }

        public void NavigateToPinPage()
        {
            throw new NotImplementedException();
        }

        public void NavigateToRegistrationUseCase()
        {
            _router.NavigateToRegisterUseCase();
        }

        public void NavigateToReconnectUseCase()
        {
            _router.NavigateToReconnectUseCase();
        }
    }
}
