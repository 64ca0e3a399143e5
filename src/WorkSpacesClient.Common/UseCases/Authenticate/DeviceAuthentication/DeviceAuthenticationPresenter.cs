/*
 * Runs the device step of sign-in. Initialise must come first, storing the method and startup
 * config. BeginUseCase then reads the device certificates from the certificate store and passes
 * their raw bytes to the authenticate manager. With no certificates, the step fails as an
 * authentication failure; otherwise the manager continues with the next method or the broker.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.UseCases.CommonGateways;
using WorkSpacesClient.Common.UseCases.CommonGateways.Authentication;
using WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;
using WorkSpacesClient.Common.UseCases.StartupUseCase;

namespace WorkSpacesClient.Common.UseCases.Authenticate.DeviceAuthentication
{
    /// <summary>The transition page shown while the client checks that this device may connect.</summary>
    public class DeviceAuthenticationPresenter : PresenterBase<IDeviceAuthenticationPresenterOutput>,
        IDeviceAuthenticationPresenterInput
    {
        private readonly IAuthenticateManager _authenticateManager;
        private readonly ICertStoreGateway _certStoreGateway;
        private DeviceAuthenticationMethod _method;
        private StartUpConfigDto _startUpConfigDto;

        public DeviceAuthenticationPresenter(IAuthenticateManager authenticateManager, ICertStoreGateway certStoreGateway)
        {
            _authenticateManager = authenticateManager;
            _certStoreGateway = certStoreGateway;
        }

        public void Initialise(DeviceAuthenticationMethod method, StartUpConfigDto startUpConfigDto)
        {
            _method = method;
            _startUpConfigDto = startUpConfigDto;
        }

        public override async Task BeginUseCase()
        {
            List<byte[]> certificates;
            try
            {
                certificates = _certStoreGateway.GetDeviceCertificates().Select(certificate => certificate.RawData).ToList();
            }
            catch (Exception ex)
            {
                Log.Error("Unable to read the device certificates: {0}", ex.Message);
                // A read error falls back to an empty list, so it takes the same failure path as a
                // device without certificates.
                certificates = new List<byte[]>();
            }

            Log.Info("Device authentication for registration {0} with {1} certificate(s)", _startUpConfigDto?.RegistrationCode, certificates.Count);
            if (certificates.Count == 0)
            {
                // Fail routes this method to the error page, since it is not a cached-credential
                // method.
                _authenticateManager.Fail(_method, new ErrorContextDto(ErrorCode.AuthenticationFailed));
                return;
            }
            // Only certificates are set here; ContinueAsync keeps the credentials that earlier
            // methods gathered.
            await _authenticateManager.ContinueAsync(_method, new BrokerAuthenticateRequestDto { DeviceCertificates = certificates })
                .ConfigureAwait(true);
        }
    }
}
