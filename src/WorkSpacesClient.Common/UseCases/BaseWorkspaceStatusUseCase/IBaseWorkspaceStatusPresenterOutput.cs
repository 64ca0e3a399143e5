/*
 * These are the calls a workspace status page's presenter makes to set its text and title, error
 * state, action buttons and links, branding and progress bar.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;

namespace WorkSpacesClient.Common.UseCases.BaseWorkspaceStatusUseCase
{
    public interface IBaseWorkspaceStatusPresenterOutput : IPresenterOutputBase
    {
        void SetRegistrationCode(string registrationCode);
        void SetUsername(string username);
        void ShowErrorWithoutRetry(string localizedMessage);
        void ShowErrorWithRetry(string localizedMessage);
        void SetMessage(string message);
        void SetTitle(string title);
        void ShowErrorIcon();
        void SetReconnectButton();
        void SetCancelButton();
        void SetLoginLink();
        void SetChangeRegistrationLink();
        void HideActionButtonsAndLinks();
        void HideActionButton();
        /// <summary>
        /// Receives both branding sources together, as ShowSession passes them.
        /// </summary>
        void SetWsAssets(PlatformWsAssetsDto assets, ClientBrandingDto cobrandingDto);
        /// <summary>
        /// Takes the username and registration code again, rather than relying on earlier
        /// SetUsername and SetRegistrationCode calls.
        /// </summary>
        void StartProgressBar(string username, string registrationCode);
    }
}
