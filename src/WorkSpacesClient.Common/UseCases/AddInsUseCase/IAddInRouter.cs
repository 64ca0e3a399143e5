/*
 * Shows an add-in error under an already localised title and message.
 */
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;

namespace WorkSpacesClient.Common.UseCases.AddInsUseCase
{
    public interface IAddInRouter
    {
        void ShowError(ErrorCode errorCode, string localizedErrorTitle, string localizedErrorMessage);
    }
}
