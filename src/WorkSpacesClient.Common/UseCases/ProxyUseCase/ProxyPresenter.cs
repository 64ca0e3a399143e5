using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;
using WorkSpacesClient.Common.UseCases.SettingUseCase;

namespace WorkSpacesClient.Common.UseCases.ProxyUseCase
{
    /// <summary>Shows the saved proxy settings, validates and saves the ones the user enters.</summary>
    public class ProxyPresenter : PresenterBase<IProxyPresenterOutput>, IProxyPresenterInput
    {
        private readonly ISettingsInteractor _settingsInteractor;

        public ProxyPresenter(ISettingsInteractor settingsInteractor)
        {
            _settingsInteractor = settingsInteractor;
        }

        public override Task BeginUseCase()
        {
            throw new NotImplementedException();
        }

        public void SetData(ProxySettings proxySettings)
        {
            throw new NotImplementedException();
        }
    }
}
