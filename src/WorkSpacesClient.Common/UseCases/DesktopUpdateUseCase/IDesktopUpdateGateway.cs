namespace WorkSpacesClient.Common.UseCases.DesktopUpdateUseCase
{
    public interface IDesktopUpdateGateway
    {
        void RefreshFeed(string updateUrl, string region);
    }
}
