/*
 * Registration page output: shows the saved registrations, the platform's WorkSpaces assets with
 * the co-branding, and the client-update banner's visibility, plus error messages with or without
 * a retry. LanguageChanged has an event-handler signature, so it can be subscribed directly to a
 * language change event.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;

namespace WorkSpacesClient.Common.UseCases.RegistrationUseCase
{
    public interface IRegistrationPresenterOutput : IPresenterOutputBase
    {
        void SetRegistrationList(IEnumerable<RegistrationPersistenceDto> registrations);

        void SetWsAssets(PlatformWsAssetsDto assets, ClientBrandingDto cobrandingDto);

        void SetClientUpdateBannerVisibility(bool isClientUpdateBannerVisible);

        void LanguageChanged(object sender, EventArgs args);

        void ShowErrorWithoutRetry(string localizedMessage);

        void ShowErrorWithRetry(string localizedMessage);
    }
}
