/*
 * Settings the error presenter fills in for the error page view: title and description, which icon
 * shows, which links and buttons appear, and the single action button's type and callback.
 * ButtonAction stays null unless a refresh is offered.
 */
using WorkSpacesClient.Common.UseCases.BaseWorkspaceStatusUseCase;

namespace WorkSpacesClient.Common.UseCases.ErrorUseCase
{
    /// <summary>What the error page shows for an error: texts, icon, buttons and links.</summary>
    public class ErrorUiContextDTO
    {
        public string ErrorTitle { get; set; }
        public string LocalizedErrorDescription { get; set; }
        public bool ShouldShowNoNetworkIcon { get; set; }
        public bool ShouldShowInfomationalIcon { get; set; }
        public bool ShouldShowBackToLogin { get; set; }
        public ButtonType ActionButtonType { get; set; }
        public Action ButtonAction { get; set; }
        public bool ShouldShowReconnectButton { get; set; }
        public bool ShouldShowChangeRegistrationButton { get; set; }
        public bool ShouldShowBackToPinPage { get; set; }
    }
}
