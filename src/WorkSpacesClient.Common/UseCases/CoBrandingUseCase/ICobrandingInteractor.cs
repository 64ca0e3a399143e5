namespace WorkSpacesClient.Common.UseCases.CoBrandingUseCase
{
    public interface ICobrandingInteractor
    {
        PlatformWsAssetsDto GetCachedAssets();
    }
}
