/*
 * Declares the single call that applies co-branding: platform assets, client branding and the URL
 * of the directory holding the assets.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;

namespace WorkSpacesClient.Common.UseCases.SmartCardPinUseCase
{
    public interface ISmartCardPinPresenterOutput : IPresenterOutputBase
    {
        void SetCobrandingAssets(PlatformWsAssetsDto platformWsAssets, ClientBrandingDto cobrandingDto, string assetsDirectoryUrl);
    }
}
