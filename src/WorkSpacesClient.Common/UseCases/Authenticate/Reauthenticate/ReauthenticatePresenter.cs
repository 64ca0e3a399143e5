using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods;

namespace WorkSpacesClient.Common.UseCases.Authenticate.Reauthenticate
{
    /// <summary>The transition page shown while the client signs in again after a session ended.</summary>
    public class ReauthenticatePresenter : PresenterBase<IReauthenticatePresenterOutput>, IReauthenticatePresenterInput
    {
        private readonly IAuthenticateManager _authenticateManager;
        private ReauthenticateAuthenticationMethod _method;

        public ReauthenticatePresenter(IAuthenticateManager authenticateManager)
        {
            _authenticateManager = authenticateManager;
        }

        public void Initialise(ReauthenticateAuthenticationMethod method)
        {
            _method = method;
        }

        public override Task BeginUseCase()
        {
            throw new NotImplementedException();
        }
    }
}
