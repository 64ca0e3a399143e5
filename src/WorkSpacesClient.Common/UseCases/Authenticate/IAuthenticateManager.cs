using WorkSpacesClient.Common.UseCases.CommonGateways.Authentication;
using WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;
using WorkSpacesClient.Common.UseCases.StartupUseCase;

namespace WorkSpacesClient.Common.UseCases.Authenticate
{
    public interface IAuthenticateManager
    {
        void ProceedTo(IEnumerable<BaseAuthenticationMethod> methods, StartUpConfigDto startUpConfigDto);

        void BeginReauthenticate();

        /// <summary>A method's step succeeded with what it gathered for the broker: runs the next method, or signs in when none is left.</summary>
        Task ContinueAsync(BaseAuthenticationMethod method, BrokerAuthenticateRequestDto gathered);

        /// <summary>A method's step failed: a reconnect falls back to a full sign-in, the others go to the error page.</summary>
        void Fail(BaseAuthenticationMethod method, ErrorContextDto context);
    }
}
