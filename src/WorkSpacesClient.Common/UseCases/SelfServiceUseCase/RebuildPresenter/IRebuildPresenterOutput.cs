/*
 * Callbacks the rebuild presenter uses to show a localized error, with or without retry, and to
 * close its window.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.RebuildPresenter
{
    public interface IRebuildPresenterOutput : IPresenterOutputBase
    {
        void ShowErrorWithoutRetry(string localizedMessage);
        void ShowErrorWithRetry(string localizedMessage);
        void Close();
    }
}
