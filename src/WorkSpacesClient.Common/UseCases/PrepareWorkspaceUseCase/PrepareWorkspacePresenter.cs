using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.PrepareWorkspaceUseCase
{
    /// <summary>After sign-in: starts or allocates the workspace and hands it to the session of its protocol.</summary>
    public class PrepareWorkspacePresenter : PresenterBase<IPrepareWorkspacePresenterOutput>, IPrepareWorkspacePresenterInput
    {
        private readonly IPrepareWorkspaceRouter _router;

        public PrepareWorkspacePresenter(IPrepareWorkspaceRouter router)
        {
            _router = router;
        }

        public override Task BeginUseCase()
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
