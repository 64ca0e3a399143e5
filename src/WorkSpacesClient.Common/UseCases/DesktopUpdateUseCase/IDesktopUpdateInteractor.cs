using WorkSpacesClient.Common.Entity;

namespace WorkSpacesClient.Common.UseCases.DesktopUpdateUseCase
{
    public interface IDesktopUpdateInteractor
    {
        void RefreshUpdateFeed(Region region);

        /// <summary>Whether the last refreshed feed offers a newer client; false before any refresh.</summary>
        Task<bool> IsUpdateAvailableAsync();
    }
}
