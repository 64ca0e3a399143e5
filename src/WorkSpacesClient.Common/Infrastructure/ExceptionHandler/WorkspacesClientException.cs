/*
 * Client exception that always carries an ErrorCode next to its message.
 */
namespace WorkSpacesClient.Common.Infrastructure.ExceptionHandler
{
    public class WorkspacesClientException : Exception
    {
        public ErrorCode ErrorCode { get; }

        /// <summary>
        /// A null message falls back to the code's name; NetworkUnavailable gives the message
        /// "NetworkUnavailable".
        /// </summary>
        public WorkspacesClientException(ErrorCode errorCode, string message = null)
            : base(message ?? errorCode.ToString())
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Takes the inner exception's message, or the code's name when the inner exception is
        /// null.
        /// </summary>
        public WorkspacesClientException(Exception innerException, ErrorCode errorCode)
            : base(innerException?.Message ?? errorCode.ToString(), innerException)
        {
            ErrorCode = errorCode;
        }
    }
}
