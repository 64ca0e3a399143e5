/*
 * Contract for pointing the update worker at a new feed URL.
 */
namespace WorkSpacesClient.Common.UseCases.DesktopUpdateUseCase
{
    public interface IDesktopUpdateWorker
    {
        void RefreshFeedURL(string feedURL);
    }
}
