/*
 * Stores and returns the current registration's co-branding assets.
 */
namespace WorkSpacesClient.Common.UseCases.CoBrandingUseCase
{
    public interface ICobrandingInteractor
    {
        PlatformWsAssetsDto GetCachedAssets();
        void SetCachedAssets(PlatformWsAssetsDto assets);
    }
}
