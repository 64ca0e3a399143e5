using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.ErrorUseCase
{
    /// <summary>The error page: shows a failure and offers the ways back.</summary>
    public class ErrorPresenter : PresenterBase<IErrorPresenterOutput>, IErrorPresenterInput
    {
        private readonly IErrorRouter _router;

        public ErrorPresenter(IErrorRouter router)
        {
            _router = router;
        }

        public void SetErrorContext(ErrorContextDto context)
        {
            throw new NotImplementedException();
        }

        public void NavigateToBeginPreSessionUseCase()
        {
            _router.NavigateToLoginPage();
        }

        public void NavigateToPinPage()
        {
            _router.NavigateToPinPage();
        }

        public void NavigateToRegistrationUseCase()
        {
            _router.NavigateToRegistrationPage();
        }

        public void NavigateToReconnectUseCase()
        {
            _router.NavigateToReconnect();
        }
    }
}
