/*
 * Declares what the SSO presenter can ask of its page. The calls run in order: show the branding,
 * set the sign-in address, uncloak the page, and then either report an error or clean up once an
 * answer arrives.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;

namespace WorkSpacesClient.Common.UseCases.Authenticate.SSOAuthentication
{
    /// <summary>The SSO sign-in page: sends the user to the identity provider and waits for its answer.</summary>
    public interface ISSOAuthenticationPresenterOutput : IPresenterOutputBase
    {
        /// <summary>
        /// Receives the identity provider's address with the state query parameter already
        /// appended, and that same state on its own.
        /// </summary>
        void SetSignInUrl(SSOUrl ssoInitiateUrl);

        void AuthFailed(string errorMessage);

        void UncloakPage();

        void SetCobrandingAssets(PlatformWsAssetsDto platformWsAssets, ClientBrandingDto cobrandingDto, string assetsDirectoryUrl);

        void ShowTimeOutError();

        void LanguageChanged(object sender, EventArgs args);

        /// <summary>
        /// The presenter calls this on every exit from the sign-in and again when an answer
        /// arrives.
        /// </summary>
        void CleanAuthResources();

        void BringToFront();

        void SetClientUpdateBannerVisibility(bool isClientUpdateBannerVisible);
    }
}
