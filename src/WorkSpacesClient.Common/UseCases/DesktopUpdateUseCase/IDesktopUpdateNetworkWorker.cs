namespace WorkSpacesClient.Common.UseCases.DesktopUpdateUseCase
{
    public interface IDesktopUpdateNetworkWorker
    {
        /// <summary>The newest version the appcast at the URL offers, or null when it offers none.</summary>
        Task<string> GetOfferedVersionAsync(string feedUrl);
    }
}
