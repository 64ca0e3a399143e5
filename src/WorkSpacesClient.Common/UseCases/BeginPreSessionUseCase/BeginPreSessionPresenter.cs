using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.Authenticate.WarpDriveAuthentication;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;
using WorkSpacesClient.Common.UseCases.StartupUseCase;

namespace WorkSpacesClient.Common.UseCases.BeginPreSessionUseCase
{
    /// <summary>The page before sign-in: finds the current registration's sign-in methods and starts them.</summary>
    public class BeginPreSessionPresenter : PresenterBase<IBeginPreSessionPresenterOutput>, IBeginPreSessionPresenterInput
    {
        private readonly IBeginPreSessionRouter _router;
        private readonly ISettingPersistenceInteractor _settingPersistenceInteractor;
        private WarpdriveSuccessAuthCredentials _warpDriveAuthInfo;

        public BeginPreSessionPresenter(IBeginPreSessionRouter router, ISettingPersistenceInteractor settingPersistenceInteractor)
        {
            _router = router;
            _settingPersistenceInteractor = settingPersistenceInteractor;
        }

        public StartUpConfigDto StartUpConfigDto { get; set; }

        public void SetWarpDriveAuthInfo(WarpdriveSuccessAuthCredentials warpDriveAuthInfo)
        {
            _warpDriveAuthInfo = warpDriveAuthInfo;
        }

        public override Task BeginUseCase()
        {
            throw new NotImplementedException();
        }
    }
}
