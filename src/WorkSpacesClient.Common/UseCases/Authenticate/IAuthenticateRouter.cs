/*
 * Navigation targets of the authentication flow: one per sign-in method (WarpDrive, SSO,
 * reconnect, device authentication), each taking its method object, plus pages for completion,
 * registration, reauthentication, the pre-session start and errors.
 */
using WorkSpacesClient.Common.UseCases.Authenticate.WarpDriveAuthentication;
using WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;
using WorkSpacesClient.Common.UseCases.StartupUseCase;

namespace WorkSpacesClient.Common.UseCases.Authenticate
{
    public interface IAuthenticateRouter
    {
        void NavigateToAuthenticationCompleteUseCase();

        /// <summary>
        /// Carries the credentials a successful WarpDrive sign-in produced.
        /// </summary>
        void NavigateToBeginPreSessionUseCase(WarpdriveSuccessAuthCredentials credentials);

        void NavigateToRegisterUseCase();

        void NavigateToReauthenticate();

        void NavigateToWarpDrive(WarpDriveAuthenticationMethod method, StartUpConfigDto startUpConfigDto);

        void NavigateToSSO(SSOAuthenticationMethod method, StartUpConfigDto startUpConfigDto);

        /// <summary>
        /// Unlike the other method navigations, takes no startup configuration.
        /// </summary>
        void NavigateToReconnect(ReconnectAuthenticationMethod method);

        void NavigateToDeviceAuth(DeviceAuthenticationMethod method, StartUpConfigDto startUpConfigDto);

        void NavigateToErrorUseCase(ErrorContextDto context);
    }
}
