/*
 * Names the failures the client reports; WorkspacesClientException carries one, and when given no
 * message it uses the member's name as its message text.
 */
namespace WorkSpacesClient.Common.Infrastructure.ExceptionHandler
{
    /// <summary>
    /// Members take implicit values from 0 in declaration order, so inserting one mid-list shifts
    /// the number of every later member.
    /// </summary>
    public enum ErrorCode
    {
        CouldNotLoadAvailablePlugins,
        FAILED_DCV_CONNECTION_ERROR_EXCEPTION_OCCURRED,
        FAILED_DCV_CONNECTION_GENERAL_ERROR,
        FAILED_DCV_CONNECTION_HOST_UNREACHABLE,
        FAILED_DCV_CONNECTION_SESSION_TOKEN_EXPIRED,
        FullScreenOnSelectedMonitorFail,
        RCU_ADDIN_NO_BROWSER,
        RCU_EMBEDDED_ADDIN_CNT_LAUNCH,
        WebView2InitFailed,
        WebView2InitOperationAborted,
        WebView2NotInstalled,
        AuthenticationFailed,
        AuthenticationExpired,
        NetworkUnavailable,
        WorkspaceNotFound,
        WorkspaceUnavailable,
        WorkspaceStartFailed,
        WorkspaceAllocationFailed,
        SessionProvisionFailed,
        SmartCardAuthenticationFailed,
        HomerunLaunchFailed,
        SelfServiceActionRefused
    }
}
