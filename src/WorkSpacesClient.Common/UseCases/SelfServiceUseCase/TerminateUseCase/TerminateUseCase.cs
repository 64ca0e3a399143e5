/*
 * Sends a terminate action for the current session through the resource-action gateway;
 * SelfService.TryAsync logs and shows any failure. The window is closed and the workspace
 * disconnected only after the call succeeds, so a failed terminate leaves the session connected.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction;
using WorkSpacesClient.Common.UseCases.MenuUseCase.MenuActions;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.TerminateUseCase
{
    /// <summary>Ends the current pools session.</summary>
    public class TerminateUseCase : PresenterBase<ITerminateUseCaseOutput>, ITerminateUseCaseInput
    {
        private readonly ISessionManager _sessionManager;
        private readonly IPerformResourceActionGateway _gateway;
        private readonly IDisconnectWorkspaceMenuAction _disconnect;

        public TerminateUseCase(ISessionManager sessionManager, IPerformResourceActionGateway gateway, IDisconnectWorkspaceMenuAction disconnect)
        {
            _sessionManager = sessionManager;
            _gateway = gateway;
            _disconnect = disconnect;
        }

        public async void Terminate()
        {
            if (await SelfService.TryAsync("Pools session end", () => _gateway.PerformResourceActionAsync(_sessionManager.CurrentSession, ResourceAction.TERMINATE),
                    message => Output?.ShowErrorWithoutRetry(message)))
            {
                // The window closes before the disconnect, and no workspace change is flagged on
                // the in-session interactor.
                Output?.Close();
                _disconnect.DisconnectWorkspace();
            }
        }
    }
}
