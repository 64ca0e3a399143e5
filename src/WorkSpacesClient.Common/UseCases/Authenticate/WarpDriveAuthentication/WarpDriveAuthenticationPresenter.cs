using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods;
using WorkSpacesClient.Common.UseCases.SettingUseCase;
using WorkSpacesClient.Common.UseCases.StartupUseCase;

namespace WorkSpacesClient.Common.UseCases.Authenticate.WarpDriveAuthentication
{
    /// <summary>Signs the user in on the directory's WarpDrive web pages.</summary>
    public class WarpDriveAuthenticationPresenter : PresenterBase<IWarpDriveAuthenticationPresenterOutput>,
        IWarpDriveAuthenticationPresenterInput
    {
        private readonly IAuthenticateManager _authenticateManager;
        private readonly ISettingsInteractor _settingsInteractor;
        private WarpDriveAuthenticationMethod _method;
        private StartUpConfigDto _startUpConfigDto;

        public WarpDriveAuthenticationPresenter(IAuthenticateManager authenticateManager, ISettingsInteractor settingsInteractor)
        {
            _authenticateManager = authenticateManager;
            _settingsInteractor = settingsInteractor;
        }

        public void Initialise(WarpDriveAuthenticationMethod method, StartUpConfigDto startUpConfigDto = null)
        {
            _method = method;
            _startUpConfigDto = startUpConfigDto;
        }

        public override Task BeginUseCase()
        {
            throw new NotImplementedException();
        }

        public void Retry()
        {
            throw new NotImplementedException();
        }

        public void SelectRegistrationCode()
        {
            throw new NotImplementedException();
        }

        public void NavigateToPageLoadedTimeOutErrorPage()
        {
            throw new NotImplementedException();
        }

        public bool ShouldStopNavigating(Uri uri)
        {
            throw new NotImplementedException();
        }

        public void WebPageNavigating(Uri uri)
        {
            throw new NotImplementedException();
        }

        public Task SetRememberMeFromUiAsync(bool userEnabled)
        {
            throw new NotImplementedException();
        }
    }
}
