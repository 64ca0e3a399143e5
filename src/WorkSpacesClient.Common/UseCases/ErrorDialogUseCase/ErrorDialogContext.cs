/*
 * Immutable carrier of an error code with its already localized title and message. The constructor
 * sets all three, and the presenter hands them to the dialog view unchanged.
 */
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;

namespace WorkSpacesClient.Common.UseCases.ErrorDialogUseCase
{
    /// <summary>An error shown in a dialog over the current page or session.</summary>
    public class ErrorDialogContext
    {
        public ErrorDialogContext(ErrorCode errorCode, string localizedErrorTitle, string localizedErrorMessage)
        {
            ErrorCode = errorCode;
            LocalizedErrorTitle = localizedErrorTitle;
            LocalizedErrorMessage = localizedErrorMessage;
        }

        public ErrorCode ErrorCode { get; }
        public string LocalizedErrorTitle { get; }
        public string LocalizedErrorMessage { get; }
    }
}
