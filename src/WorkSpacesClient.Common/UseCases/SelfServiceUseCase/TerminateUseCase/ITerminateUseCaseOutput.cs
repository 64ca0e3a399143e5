/*
 * Callbacks the terminate use case uses to show a localized error, with or without retry, and to
 * close its window.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.TerminateUseCase
{
    public interface ITerminateUseCaseOutput : IPresenterOutputBase
    {
        void ShowErrorWithoutRetry(string localizedMessage);
        void ShowErrorWithRetry(string localizedMessage);
        void Close();
    }
}
