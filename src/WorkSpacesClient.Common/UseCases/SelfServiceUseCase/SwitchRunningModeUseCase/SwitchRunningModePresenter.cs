using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase
{
    /// <summary>Lists the running modes of the current workspace and switches to the one chosen.</summary>
    public class SwitchRunningModePresenter : PresenterBase<ISwitchRunningModePresenterOutput>, ISwitchRunningModePresenterInput
    {
        private readonly ISwitchRunningModeRouter _router;

        public SwitchRunningModePresenter(ISwitchRunningModeRouter router)
        {
            _router = router;
        }

        public override Task BeginUseCase()
        {
            throw new NotImplementedException();
        }

        public void SwitchRunningMode(RunningMode runningMode)
        {
            throw new NotImplementedException();
        }
    }
}
