using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods;
using WorkSpacesClient.Common.UseCases.StartupUseCase;

namespace WorkSpacesClient.Common.UseCases.Authenticate.DeviceAuthentication
{
    /// <summary>The transition page shown while the client checks that this device may connect.</summary>
    public class DeviceAuthenticationPresenter : PresenterBase<IDeviceAuthenticationPresenterOutput>,
        IDeviceAuthenticationPresenterInput
    {
        private readonly IAuthenticateManager _authenticateManager;
        private DeviceAuthenticationMethod _method;
        private StartUpConfigDto _startUpConfigDto;

        public DeviceAuthenticationPresenter(IAuthenticateManager authenticateManager)
        {
            _authenticateManager = authenticateManager;
        }

        public void Initialise(DeviceAuthenticationMethod method, StartUpConfigDto startUpConfigDto)
        {
            _method = method;
            _startUpConfigDto = startUpConfigDto;
        }

        public override Task BeginUseCase()
        {
            throw new NotImplementedException();
        }
    }
}
