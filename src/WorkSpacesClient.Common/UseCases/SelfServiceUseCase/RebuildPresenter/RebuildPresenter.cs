/*
 * Sends a rebuild action for the current session through the resource-action gateway;
 * SelfService.TryAsync logs and shows any failure. On success, it flags a workspace change on the
 * in-session interactor, closes the window and disconnects. On failure, the session stays
 * connected and the flag is left untouched.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction;
using WorkSpacesClient.Common.UseCases.MenuUseCase.MenuActions;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.RebuildPresenter
{
    /// <summary>Rebuilds the current workspace; the session then ends on the workspace-status page.</summary>
    public class RebuildPresenter : PresenterBase<IRebuildPresenterOutput>, IRebuildPresenterInput
    {
        private readonly ISessionManager _sessionManager;
        private readonly IPerformResourceActionGateway _gateway;
        private readonly IDisconnectWorkspaceMenuAction _disconnect;
        private readonly InSessionInteractor _inSessionInteractor;

        public RebuildPresenter(ISessionManager sessionManager, IPerformResourceActionGateway gateway,
            IDisconnectWorkspaceMenuAction disconnect, InSessionInteractor inSessionInteractor)
        {
            _sessionManager = sessionManager;
            _gateway = gateway;
            _disconnect = disconnect;
            _inSessionInteractor = inSessionInteractor;
        }

        public async void Rebuild()
        {
            if (await SelfService.TryAsync("Rebuild", () => _gateway.PerformResourceActionAsync(_sessionManager.CurrentSession, ResourceAction.REBUILD),
                    message => Output?.ShowErrorWithoutRetry(message)))
            {
                // The flag is set first, so it is already in place when the window closes and the
                // disconnect starts.
                _inSessionInteractor.WorkspaceChangeRequested = true;
                Output?.Close();
                _disconnect.DisconnectWorkspace();
            }
        }
    }
}
