namespace WorkSpacesClient.Common.UseCases.DesktopUpdateUseCase
{
    /// <summary>
    /// Reads the client update feed for a region.
    /// </summary>
    public interface IDesktopUpdateGateway
    {
        /// <summary>Hands the region's appcast to the update worker and returns the newest version it offers (null if none).</summary>
        Task<string> RefreshFeed(string updateUrl, string region);
    }
}
