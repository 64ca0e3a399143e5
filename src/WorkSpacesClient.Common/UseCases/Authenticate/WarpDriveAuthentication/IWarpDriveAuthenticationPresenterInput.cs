using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.Authenticate.WarpDriveAuthentication
{
    /// <summary>
    /// These are the calls a WarpDrive sign-in web view makes on its presenter: retry, change
    /// registration code, time out, vet and report each navigation, and store remember-me.
    /// </summary>
    public interface IWarpDriveAuthenticationPresenterInput : IPresenterInputBase
    {
        void Retry();

        void SelectRegistrationCode();

        void NavigateToPageLoadedTimeOutErrorPage();

        bool ShouldStopNavigating(Uri uri);

        void WebPageNavigating(Uri uri);

        Task SetRememberMeFromUiAsync(bool userEnabled);
    }
}
