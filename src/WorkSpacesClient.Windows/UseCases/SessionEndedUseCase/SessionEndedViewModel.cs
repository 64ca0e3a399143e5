/*
 * Fills the session-ended screen from a SessionEndedDto using helpers of the shared workspace
 * status base view model. It sets the title, the spinner or disconnected icon, the message, user
 * name and registration text, and decides which links and buttons appear.
 */
using System.Windows;
using WorkSpacesClient.Common.UseCases.SessionEndedUseCase;
using WorkSpacesClient.Windows.UseCases.BaseWorkspaceStatusUseCase;

namespace WorkSpacesClient.Windows.UseCases.SessionEndedUseCase
{
    public class SessionEndedViewModel :  BaseWorkspaceStatusViewModel<ISessionEndedPresenterInput>, ISessionEndedPresenterOutput
    {  
        public void SetData(SessionEndedDto dto)
        {
            SetTitle(dto.Title);

            if (dto.ShouldShowSpinner) {
                SetStatusIcon(SPINNER_ICON_NAME, isSpinning: true);
            } else {
                SetStatusIcon(DISCONNECTED_ICON_NAME, isSpinning: false);
            }

            // A null message becomes an empty string before it reaches SetMessage.
            SetMessage(dto.LocalizedMessage ?? string.Empty);
            SetUsername(dto.UserName);
            SetRegistrationCode(dto.CustomDescription);

            // Without links, both link areas are Collapsed and take no layout space.
            if (!dto.ShouldShowLinks)
            {
                ChangeRegistrationVisibility = Visibility.Collapsed;
                BackToLoginVisibility = Visibility.Collapsed;

            }
            else
            {
                SetChangeRegistrationLink();
                SetLoginLink();
            }

            if (!dto.ShouldHideReconnectButton)
            {
                SetReconnectButton();
            }
            else
            {
                // Hidden, unlike Collapsed above, keeps the buttons' space, so the layout does not
                // shift when the reconnect and cancel buttons disappear.
                ReconnectVisibility = Visibility.Hidden;
                CancelVisibility = Visibility.Hidden;
            }
        }
    }
}
