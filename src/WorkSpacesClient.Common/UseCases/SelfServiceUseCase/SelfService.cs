/*
 * A shared wrapper for the self-service calls: it turns any exception into a log entry, a
 * localized message and a false result.
 */
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.Services.Localization;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase
{
    internal static class SelfService
    {
        /// <summary>Runs a broker call; a failure is logged and shown through <paramref name="showError"/>.</summary>
        public static async Task<bool> TryAsync(string what, Func<Task> call, Action<string> showError)
        {
            try
            {
                await call();
                Log.Info("{0}: done", what);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("{0} failed: {1}", what, ex.Message);
                // Only a WorkspacesClientException with SelfServiceActionRefused gets its own
                // message; every other exception, including cancellation, shows the generic one.
                showError(ex is WorkspacesClientException { ErrorCode: ErrorCode.SelfServiceActionRefused }
                    ? LocalizedStrings.SELF_SERVICE_ACTION_REFUSED
                    : LocalizedStrings.GENERIC_ERROR_MESSAGE);
                return false;
            }
        }
    }
}
