/*
 * Sends a reboot action for the current session through the resource-action gateway;
 * SelfService.TryAsync logs and shows any failure. The window is closed and the workspace
 * disconnected only after the call succeeds, so a failed reboot leaves the session connected.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction;
using WorkSpacesClient.Common.UseCases.MenuUseCase.MenuActions;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.RebootPresenter
{
    /// <summary>Reboots the current workspace; the session then ends.</summary>
    public class RebootPresenter : PresenterBase<IRebootPresenterOutput>, IRebootPresenterInput
    {
        private readonly ISessionManager _sessionManager;
        private readonly IPerformResourceActionGateway _gateway;
        private readonly IDisconnectWorkspaceMenuAction _disconnect;

        public RebootPresenter(ISessionManager sessionManager, IPerformResourceActionGateway gateway, IDisconnectWorkspaceMenuAction disconnect)
        {
            _sessionManager = sessionManager;
            _gateway = gateway;
            _disconnect = disconnect;
        }

        public async void Reboot()
        {
            if (await SelfService.TryAsync("Reboot", () => _gateway.PerformResourceActionAsync(_sessionManager.CurrentSession, ResourceAction.REBOOT),
                    message => Output?.ShowErrorWithoutRetry(message)))
            {
                // The window closes before the disconnect, and unlike a rebuild, no workspace
                // change is flagged here.
                Output?.Close();
                _disconnect.DisconnectWorkspace();
            }
        }
    }
}
