/*
 * Declares the callbacks the proxy presenter drives: showing the saved settings, marking the
 * invalid fields and closing the window after a save.
 */
using System.ComponentModel.DataAnnotations;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;

namespace WorkSpacesClient.Common.UseCases.ProxyUseCase
{
    public interface IProxyPresenterOutput : IPresenterOutputBase
    {
        void SetData(ProxySettings proxySettings);
        void ShowValidationErrors(ValidationResult result);
        void CloseWindow();
    }
}
