using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.UseCases.SettingUseCase;

namespace WorkSpacesClient.Common.UseCases.HealthCheckUseCase
{
    /// <summary>Checks the network adapter, the internet, the WorkSpaces endpoint, the streaming ports and the round-trip time.</summary>
    public class HealthCheckPresenter : PresenterBase<IHealthCheckPresenterOutput>, IHealthCheckPresenterInput
    {
        private readonly ISettingsInteractor _settingsInteractor;
        private readonly ISessionManager _sessionManager;
        private readonly IStateManager _stateManager;

        public HealthCheckPresenter(ISettingsInteractor settingsInteractor, ISessionManager sessionManager,
            IStateManager stateManager)
        {
            _settingsInteractor = settingsInteractor;
            _sessionManager = sessionManager;
            _stateManager = stateManager;
        }

        public override Task BeginUseCase()
        {
            throw new NotImplementedException();
        }
    }
}
