using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.DisplayWorkspaceStatusUseCase
{
    /// <summary>Shows a workspace that is changing (rebuild, compute type) until it is available again.</summary>
    public class DisplayWorkspaceStatusPresenter : PresenterBase<IDisplayWorkspaceStatusPresenterOutput>, IDisplayWorkspaceStatusPresenterInput
    {
        private readonly IDisplayWorkspaceStatusRouter _router;

        public DisplayWorkspaceStatusPresenter(IDisplayWorkspaceStatusRouter router)
        {
            _router = router;
        }

        public override Task BeginUseCase()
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
            _router.NavigateToRegistrationUseCase();
        }

        public void NavigateToReconnectUseCase()
        {
            _router.NavigateToReconnectUseCase();
        }
    }
}
