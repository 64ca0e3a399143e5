/*
 * Lists where the begin-pre-session step can lead: registration, authentication with the available
 * sign-in methods and the startup config, or the error page with its context.
 */
using WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;
using WorkSpacesClient.Common.UseCases.StartupUseCase;

namespace WorkSpacesClient.Common.UseCases.BeginPreSessionUseCase
{
    public interface IBeginPreSessionRouter
    {
        void NavigateToRegisterUseCase();

        void NavigateToAuthenticationUseCase(IEnumerable<BaseAuthenticationMethod> methods, StartUpConfigDto startUpConfigDto);

        void NavigateToErrorUseCase(ErrorContextDto context);
    }
}
