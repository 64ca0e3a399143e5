namespace WorkSpacesClient.Common.UseCases.CoBrandingUseCase
{
    /// <summary>Keeps the co-branding assets of the current registration.</summary>
    public class CobrandingInteractor : ICobrandingInteractor
    {
        private PlatformWsAssetsDto _cachedAssets;

        public PlatformWsAssetsDto GetCachedAssets() => _cachedAssets;

        public void SetCachedAssets(PlatformWsAssetsDto assets) => _cachedAssets = assets;
    }
}
