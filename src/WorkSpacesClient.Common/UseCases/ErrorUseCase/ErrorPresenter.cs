/*
 * Turns an error code into the error page's settings. Every page gets the back-to-login link, then
 * a switch picks texts, icon and buttons per code; any code without a case gets generic texts and
 * a change-registration button. A refresh action carried by the context replaces whatever refresh
 * target the switch chose. The navigation methods forward straight to the router.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.BaseWorkspaceStatusUseCase;

namespace WorkSpacesClient.Common.UseCases.ErrorUseCase
{
    /// <summary>The error page: shows a failure and offers the ways back.</summary>
    public class ErrorPresenter : PresenterBase<IErrorPresenterOutput>, IErrorPresenterInput
    {
        private readonly IErrorRouter _router;

        public ErrorPresenter(IErrorRouter router)
        {
            _router = router;
        }

        public void SetErrorContext(ErrorContextDto context)
        {
            // The context must not be null, because its ErrorCode is read first.
            Log.Info("Showing error page for {0}", context.ErrorCode);
            // Back-to-login is set for every code; the cases below only add to it.
            var ui = new ErrorUiContextDTO { ShouldShowBackToLogin = true };
            switch (context.ErrorCode)
            {
                case ErrorCode.AuthenticationFailed:
                    SetTexts(ui, LocalizedStrings.SIGN_IN_FAILED_TITLE, LocalizedStrings.SIGN_IN_FAILED_MESSAGE);
                    ui.ShouldShowChangeRegistrationButton = true;
                    break;
                case ErrorCode.AuthenticationExpired:
                    SetTexts(ui, LocalizedStrings.SIGN_IN_EXPIRED_TITLE, LocalizedStrings.SIGN_IN_EXPIRED_MESSAGE);
                    ui.ShouldShowInfomationalIcon = true;
                    break;
                case ErrorCode.SmartCardAuthenticationFailed:
                    SetTexts(ui, LocalizedStrings.SMART_CARD_SIGN_IN_FAILED_TITLE, LocalizedStrings.SMART_CARD_SIGN_IN_FAILED_MESSAGE);
                    ui.ShouldShowBackToPinPage = true;
                    break;
                case ErrorCode.NetworkUnavailable:
                    SetTexts(ui, LocalizedStrings.NO_NETWORK_TITLE, LocalizedStrings.NO_NETWORK_MESSAGE);
                    ui.ShouldShowNoNetworkIcon = true;
                    ui.ShouldShowReconnectButton = true;
                    break;
                case ErrorCode.WorkspaceNotFound:
                    SetTexts(ui, LocalizedStrings.NO_WORKSPACE_TITLE, LocalizedStrings.NO_WORKSPACE_MESSAGE);
                    ui.ShouldShowInfomationalIcon = true;
                    ui.ShouldShowChangeRegistrationButton = true;
                    break;
                // Refresh prepares the workspace again: the router's "PIN page" is workspace preparation.
                case ErrorCode.WorkspaceUnavailable:
                    SetTexts(ui, LocalizedStrings.WORKSPACE_UNAVAILABLE_TITLE, LocalizedStrings.WORKSPACE_UNAVAILABLE_MESSAGE);
                    SetRefreshButton(ui, _router.NavigateToPinPage);
                    break;
                case ErrorCode.WorkspaceStartFailed:
                    SetTexts(ui, LocalizedStrings.WORKSPACE_START_FAILED_TITLE, LocalizedStrings.WORKSPACE_START_FAILED_MESSAGE);
                    SetRefreshButton(ui, _router.NavigateToPinPage);
                    break;
                case ErrorCode.WorkspaceAllocationFailed:
                // Allocation and session provisioning failures share the connection-failed page
                // and its Reconnect button.
                case ErrorCode.SessionProvisionFailed:
                    SetTexts(ui, LocalizedStrings.CONNECTION_FAILED_TITLE, LocalizedStrings.CONNECTION_FAILED_MESSAGE);
                    ui.ShouldShowReconnectButton = true;
                    break;
                // Reached by any code that has no case above.
                default:
                    SetTexts(ui, LocalizedStrings.GENERIC_ERROR, LocalizedStrings.GENERIC_ERROR_MESSAGE);
                    ui.ShouldShowChangeRegistrationButton = true;
                    break;
            }
            // Checked after the switch, so the context's own action wins. Example:
            // WorkspaceUnavailable with a RefreshAction refreshes through that action, not through
            // the router's PIN page route.
            if (context.RefreshAction != null)
            {
                SetRefreshButton(ui, context.RefreshAction);
            }
            // Output may be null, in which case nothing is shown.
            Output?.SetErrorContext(ui);
        }

        private static void SetTexts(ErrorUiContextDTO ui, string title, string description)
        {
            ui.ErrorTitle = title;
            ui.LocalizedErrorDescription = description;
        }

        /// <summary>
        /// The page has a single action button, so a later call replaces the earlier type and
        /// action.
        /// </summary>
        private static void SetRefreshButton(ErrorUiContextDTO ui, Action action)
        {
            ui.ActionButtonType = ButtonType.Refresh;
            ui.ButtonAction = action;
        }

        public void NavigateToBeginPreSessionUseCase()
        {
            // On this router, begin-pre-session means the login page.
            _router.NavigateToLoginPage();
        }

        public void NavigateToPinPage()
        {
            _router.NavigateToPinPage();
        }

        public void NavigateToRegistrationUseCase()
        {
            _router.NavigateToRegistrationPage();
        }

        public void NavigateToReconnectUseCase()
        {
            _router.NavigateToReconnect();
        }
    }
}
