/*
 * Keeps one update check task at a time. Each registration change, or a direct RefreshUpdateFeed
 * call, starts a new check and replaces the stored task, and IsUpdateAvailableAsync hands back
 * whichever task is current. A check resolves the region's update URL against the program
 * directory, refreshes the feed through the gateway and compares versions; any exception yields
 * false.
 */
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.Events;

namespace WorkSpacesClient.Common.UseCases.DesktopUpdateUseCase
{
    /// <summary>Points the update worker at the appcast of the current registration's region, whenever it changes.</summary>
    public class DesktopUpdateInteractor : IDesktopUpdateInteractor
    {
        private readonly IDevice _device;
        private readonly IDesktopUpdateGateway _gateway;
        /// <summary>
        /// Replaced by each refresh without being awaited, so a caller holding an earlier task
        /// keeps that earlier result.
        /// </summary>
        private Task<bool> _updateCheck = Task.FromResult(false);

        public DesktopUpdateInteractor(IDevice device, IDesktopUpdateGateway gateway, IRegistrationEvent registrationEvent)
        {
            _device = device;
            _gateway = gateway;
            // Each change builds a Region from the new current registration's region code.
            registrationEvent.CurrentRegistrationChangeHandler += (sender, args) =>
                RefreshUpdateFeed(new Region(args.UpdatedCurrentRegistration.RegionCode));
        }

        public void RefreshUpdateFeed(Region region)
        {
            // The check is started and stored but not awaited, so the registration handler returns
            // at once.
            _updateCheck = CheckAsync(region);
        }

        public Task<bool> IsUpdateAvailableAsync() => _updateCheck;

        private async Task<bool> CheckAsync(Region region)
        {
            try
            {
                // A relative update URL (the local feed) lies beside the program.
                var updateUrl = new Uri(new Uri(_device.BaseDirectory), _device.GetUpdateUrl(region)).AbsoluteUri;
                // ConfigureAwait(false) is used because nothing after this await touches the UI.
                var offeredVersion = await _gateway.RefreshFeed(updateUrl, region.Name).ConfigureAwait(false);
                Log.Info("The update feed of {0} offers {1}; this client is {2}", region.Name, offeredVersion ?? "nothing",
                    _device.ProductVersion);
                // Both strings must parse; a null or malformed version gives false. Example:
                // offered 3.1.0 against current 3.0.9 gives true, while 3.0.9 against 3.0.9 gives
                // false.
                return Version.TryParse(offeredVersion, out var offered) &&
                       Version.TryParse(_device.ProductVersion, out var current) && offered > current;
            }
            catch (Exception e)
            {
                Log.Error("Update check for region {0} failed: {1}", region.Name, e.Message);
                return false;
            }
        }
    }
}
