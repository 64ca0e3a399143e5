/*
 * Opens and closes a workspace's add-ins by following app state changes. When the in-session state
 * turns on, it fetches the session's add-ins from the broker gateway and opens each one. When the
 * session-finished state turns on, it closes those whose windows are still open. Both actions run
 * on the main thread. Each fetch replaces _addIns; the previous list serves only to find an add-in
 * with the same ID whose window is still open, which is brought to front instead of launched
 * again.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.AddInsUseCase.Data;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker;

namespace WorkSpacesClient.Common.UseCases.AddInsUseCase
{
    /// <summary>
    /// Launches the workspace's add-ins when its session starts (one whose window is still open is brought to front
    /// instead) and closes their windows when the session finishes.
    /// </summary>
    public class AddInsManager : IAddInsManager
    {
        private readonly IAddInsWindowManager _addInsWindowManager;
        private readonly IAddInRouter _addInRouter;
        private readonly ISessionManager _sessionManager;
        private readonly IWsBrokerAddInsGateway _addInsGateway;
        private readonly Lazy<IMainThread> _mainThread;
        /// <summary>
        /// Starts empty, so a first launch reuses nothing and a close before any launch does
        /// nothing.
        /// </summary>
        private List<AddInInfo> _addIns = new List<AddInInfo>();

        public AddInsManager(IAddInsWindowManager addInsWindowManager, IAddInRouter addInRouter, IStateManager stateManager,
            ISessionManager sessionManager, IWsBrokerAddInsGateway addInsGateway, Lazy<IMainThread> mainThread)
        {
            _addInsWindowManager = addInsWindowManager;
            _addInRouter = addInRouter;
            _sessionManager = sessionManager;
            _addInsGateway = addInsGateway;
            _mainThread = mainThread;
            stateManager.StateChanged += OnStateChanged;
        }

        private void OnStateChanged(object sender, AppStateChangedEventArgs e)
        {
            // A state being switched off triggers nothing.
            if (e.UpdatingState == WorkspaceAppState.InSession && e.CurrentStates[e.UpdatingState])
            {
                // The launch task is not awaited, so the handler returns at once.
                _mainThread.Value.ExecuteOnMainThread(() => _ = LaunchAddInsAsync());
            }
            else if (e.UpdatingState == WorkspaceAppState.SessionFinished && e.CurrentStates[e.UpdatingState])
            {
                _mainThread.Value.ExecuteOnMainThread(CloseAddIns);
            }
        }

        private async Task LaunchAddInsAsync()
        {
            var previous = _addIns;
            try
            {
                _addIns = await _addInsGateway.GetAddInsAsync(_sessionManager.CurrentSession).ConfigureAwait(true) ?? new List<AddInInfo>();
            }
            catch (Exception e)
            {
                Log.Error($"Unable to get the add-ins of the session: {e.Message}");
                // After a failed fetch, _addIns keeps the earlier list, so a later close still
                // reaches the earlier windows.
                return;
            }

            foreach (var addIn in _addIns)
            {
                // Null for a new add-in or for one without a browser; IsOpen is then asked about a
                // null window.
                var running = previous.FirstOrDefault(a => a.AddInId == addIn.AddInId)?.RunningBrowser;
                if (_addInsWindowManager.IsOpen(running?.WinId))
                {
                    Log.Info($"Add-in {addIn.Name} is open already");
                    addIn.RunningBrowser = running;
                    _addInsWindowManager.BringToFront(running.WinId);
                    continue;
                }

                try
                {
                    Log.Info($"Launching add-in {addIn.Name}");
                    addIn.RunningBrowser = await _addInsWindowManager.ShowAddInWindow(addIn, true).ConfigureAwait(true);
                }
                catch (Exception e)
                {
                    Log.Error($"Unable to launch add-in {addIn.Name}: {e.Message}");
                    // Only client exceptions show a message. The no-browser code gets its own text
                    // and any other code gets the embedded-launch text. The message appears under
                    // the add-in's name, or under a default title when the name is empty.
                    if (e is WorkspacesClientException { ErrorCode: var code })
                    {
                        _addInRouter.ShowError(code, string.IsNullOrEmpty(addIn.Name) ? LocalizedStrings.ADDIN_WINDOW_TITLE : addIn.Name,
                            code == ErrorCode.RCU_ADDIN_NO_BROWSER ? LocalizedStrings.ADDIN_NO_BROWSER_MESSAGE : LocalizedStrings.ADDIN_EMBEDDED_CANNOT_LAUNCH_MESSAGE);
                    }
                }
            }
        }

        private void CloseAddIns()
        {
            // Add-ins whose recorded window is gone are skipped; each close result is logged.
            foreach (var addIn in _addIns.Where(a => _addInsWindowManager.IsOpen(a.RunningBrowser?.WinId)))
            {
                Log.Info($"Closing add-in {addIn.Name}: {_addInsWindowManager.CloseAddInWindow(addIn)}");
            }
        }
    }
}
