using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;

namespace WorkSpacesClient.Common.UseCases.ErrorUseCase
{
    /// <summary>The failure a use case hands to the error page.</summary>
    public class ErrorContextDto
    {
        public ErrorContextDto(ErrorCode errorCode, Action refreshAction = null)
        {
            ErrorCode = errorCode;
            RefreshAction = refreshAction;
        }

        public ErrorCode ErrorCode { get; }

        /// <summary>What the page's Refresh button does, when the failing use case can try again itself.</summary>
        public Action RefreshAction { get; }
    }
}
