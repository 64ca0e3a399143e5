/*
 * Handles the error screen. A router sends the user back to sign-in, PIN entry or registration, or
 * starts reauthentication. A view model turns an error context into a title, message, icon and a
 * set of visible buttons. Each call to SetErrorContext first collapses the login link and the
 * context action, then shows only what the new context asks for, so a reused screen does not keep
 * controls from an earlier error.
 */
using System.Windows;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.Authenticate;
using WorkSpacesClient.Common.UseCases.BaseWorkspaceStatusUseCase;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.UI;
using WorkSpacesClient.Windows.UseCases.BaseWorkspaceStatusUseCase;

namespace WorkSpacesClient.Windows.UseCases.ErrorUseCase
{
    internal class ErrorRouter : IErrorRouter
    {
        private readonly INavigationService _navigationService;
        private readonly IAuthenticateManager _authenticateManager;

        public ErrorRouter(INavigationService navigationService, IAuthenticateManager authenticateManager)
        {
            _navigationService = navigationService;
            _authenticateManager = authenticateManager;
        }
        public void NavigateToLoginPage()
        {
            _navigationService.NavigateTo<Windows.UseCases.BeginPreSessionUseCase.BeginPreSessionViewModel, Common.UseCases.BeginPreSessionUseCase.BeginPreSessionPresenter,
                Common.UseCases.BeginPreSessionUseCase.IBeginPreSessionPresenterInput, Common.UseCases.BeginPreSessionUseCase.IBeginPreSessionPresenterOutput>();
        }

        public void NavigateToPinPage()
        {
            _navigationService.NavigateTo<Windows.UseCases.PrepareWorkspaceUseCase.PrepareWorkspaceViewModel,
            Common.UseCases.PrepareWorkspaceUseCase.PrepareWorkspacePresenter, Common.UseCases.PrepareWorkspaceUseCase.IPrepareWorkspacePresenterInput,
            Common.UseCases.PrepareWorkspaceUseCase.IPrepareWorkspacePresenterOutput>();
        }

        public void NavigateToReconnect()
        {
            // Reconnect starts reauthentication through the authenticate manager instead of
            // calling the navigation service.
            _authenticateManager.BeginReauthenticate();
        }

        public void NavigateToRegistrationPage()
        {
            _navigationService.NavigateTo<Windows.UseCases.RegistrationUseCase.RegistrationViewModel, Common.UseCases.RegistrationUseCase.RegistrationPresenter,
            Common.UseCases.RegistrationUseCase.IRegistrationPresenterInput, Common.UseCases.RegistrationUseCase.IRegistrationPresenterOutput>();
        }
    }

    public class ErrorViewModel : BaseWorkspaceStatusViewModel<IErrorPresenterInput>, IErrorPresenterOutput
    {
        /// <summary>
        /// The context must not be null, since its members are read directly.
        /// </summary>
        public void SetErrorContext(ErrorUiContextDTO context)
        {
            SetTitle(context.ErrorTitle);
            SetMessage(context.LocalizedErrorDescription);

            // Icons are chosen in order: no-network, then informational, then error. A context
            // with both flags set shows the no-network icon.
            if (context.ShouldShowNoNetworkIcon)
            {
                SetStatusIcon(NO_NETWORK_ICON_NAME);
            }
            else if (context.ShouldShowInfomationalIcon)
            {
                SetStatusIcon(INFO_ICON_NAME);
            }
            else
            {
                SetStatusIcon(ERROR_ICON_NAME);
            }

            // Collapsed first, so the link stays hidden unless ShouldShowBackToLogin leads to
            // SetLoginLink.
            BackToLoginVisibility = Visibility.Collapsed;

            if (context.ShouldShowBackToLogin)
            {
                SetLoginLink();
            }

            ContextActionVisibility = Visibility.Collapsed;

            // Any action type other than None hides reconnect and cancel. Only Refresh then gets a
            // visible button, so any other type leaves all three hidden.
            if (context.ActionButtonType != ButtonType.None)
            {
                ReconnectVisibility = Visibility.Collapsed;
                CancelVisibility = Visibility.Collapsed;
                ContextActionVisibility = Visibility.Visible;
                if (context.ActionButtonType == ButtonType.Refresh)
                {
                    ContextActionName = LocalizedStrings.REFRESH_BUTTON;
                    // The lambda reads ButtonAction when clicked, and the null-conditional call
                    // makes a click do nothing when no action was supplied.
                    ContextActionCommand = new RelayCommand(() => context.ButtonAction?.Invoke());
                }
                else
                {
                    ContextActionVisibility = Visibility.Collapsed;
                }
            }
            else if (context.ShouldShowReconnectButton)
            {
                SetReconnectButton();
            }
            else
            {
                // With neither an action nor a reconnect requested, both reconnect and cancel stay
                // hidden.
                ReconnectVisibility = Visibility.Collapsed;
                CancelVisibility = Visibility.Collapsed;
            }

            // Change registration and back-to-PIN are set straight from their flags on every call,
            // whatever branch ran above.
            ChangeRegistrationVisibility = context.ShouldShowChangeRegistrationButton
                ? Visibility.Visible
                : Visibility.Collapsed;

            BackToPinVisibility = context.ShouldShowBackToPinPage ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
