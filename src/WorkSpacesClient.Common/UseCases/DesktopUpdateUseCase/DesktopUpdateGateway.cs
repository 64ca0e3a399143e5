/*
 * Builds the feed URL by appending the region's appcast file name to the update URL, points the
 * update worker at that feed, and returns the newest version the feed offers. The worker is
 * repointed before the version is read. The returned task is not awaited here, so errors from
 * reading the feed are left to the caller.
 */
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Common.UseCases.DesktopUpdateUseCase
{
    /// <summary>Hands the region's appcast URL to the update worker and reads the version the appcast offers.</summary>
    public class DesktopUpdateGateway : IDesktopUpdateGateway
    {
        private readonly IDesktopUpdateWorker _worker;
        private readonly IDesktopUpdateInfoWorker _infoWorker;
        private readonly IDesktopUpdateNetworkWorker _networkWorker;

        public DesktopUpdateGateway(IDesktopUpdateWorker worker, IDesktopUpdateInfoWorker infoWorker,
            IDesktopUpdateNetworkWorker networkWorker)
        {
            _worker = worker;
            _infoWorker = infoWorker;
            _networkWorker = networkWorker;
        }

        public Task<string> RefreshFeed(string updateUrl, string region)
        {
            var feedUrl = updateUrl + _infoWorker.GetAppcastFileName(region);
            Log.Info("Update feed: {0}", feedUrl);
            _worker.RefreshFeedURL(feedUrl);
            return _networkWorker.GetOfferedVersionAsync(feedUrl);
        }
    }
}
