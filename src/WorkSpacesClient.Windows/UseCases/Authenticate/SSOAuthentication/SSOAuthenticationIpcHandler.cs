/*
 * Runs the IPC server that receives single sign-on results from another process and passes them to
 * the sign-in presenter on a captured synchronization context. StartServer creates the server once
 * under the given pipe name. The server's started event moves CurrentState from Pending to
 * Started, and only in that state does an incoming SendAuthenticationDetailsAsync call forward the
 * auth state, code and provider. StopServer marks the handler Stopped, after which it neither
 * restarts nor forwards details.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.UseCases.Authenticate.SSOAuthentication;
using WorkSpacesClient.Windows.ipc;
using WorkSpacesClient.Windows.ipc.model;

namespace WorkSpacesClient.Windows.UseCases.Authenticate.SSOAuthentication;

public class SSOAuthenticationIpcHandler : SSOAuthenticationService.IAsync
{
    public SSOAuthenticationServerState CurrentState { get; set; }
    private readonly ISSOAuthenticationPresenterInput _ssoAuthenticationPresenterInput;
    private SSOAuthenticationServer _ssoAuthServer;
    private SynchronizationContext _synchronizationContext;

    public SSOAuthenticationIpcHandler(ISSOAuthenticationPresenterInput ssoAuthenticationPresenterInput, SynchronizationContext synchronizationContext)
    {
        _ssoAuthenticationPresenterInput = ssoAuthenticationPresenterInput;
        _synchronizationContext = synchronizationContext;
        CurrentState = SSOAuthenticationServerState.Pending;
    }

    public async Task StartServer(string pipeName)
    {
        // Guards against a second start: once a server exists, or the state has left Pending
        // (including after StopServer), the call only logs.
        if (_ssoAuthServer != null || CurrentState != SSOAuthenticationServerState.Pending)
        {
            Log.Info("IPC server has already been created or started");
            return;
        }
        _ssoAuthServer = new SSOAuthenticationServer(pipeName, this);
        _ssoAuthServer.ServerStarted += OnServerStarted;
        await _ssoAuthServer.Start();
    }

    private void OnServerStarted()
    {
        CurrentState = SSOAuthenticationServerState.Started;
    }

    public void StopServer()
    {
        if (CurrentState == SSOAuthenticationServerState.Stopped)
        {
            Log.Info("IPC server is already in stopped state");
            return;
        }

        try
        {
            Log.Info("Stopping IPC server");
            // The state is set to Stopped before the server is stopped, so it stays Stopped even
            // if Stop throws; errors are logged, not rethrown.
            CurrentState = SSOAuthenticationServerState.Stopped;
            _ssoAuthServer.Stop();
        }
        catch (Exception e)
        {
            Log.Error("Error occurred while stopping IPC server", e);
        }
    }

    Task<SSOAuthenticationServerState> SSOAuthenticationService.IAsync.SendAuthenticationDetailsAsync(SSOAuthenticationDetails authDetails, CancellationToken cancellationToken)
    {
        // Before the server has started, or once details were received or the server stopped, the
        // current state is returned and nothing is forwarded, so only the first call is acted on.
        if (CurrentState != SSOAuthenticationServerState.Started)
        {
            return Task.FromResult(CurrentState);
        }

        Log.Info($"SendAuthenticationDetailsAsync called by client");
        CurrentState = SSOAuthenticationServerState.AuthReceived;
        // Post queues the presenter's completion on the captured context and returns at once, so
        // AuthFinished is reported to the client before the presenter has run.
        _synchronizationContext.Post(o => _ssoAuthenticationPresenterInput.CompleteUseCaseAsync(authDetails.AuthState, authDetails.AuthCode, authDetails.AuthProvider),
            null);
        CurrentState = SSOAuthenticationServerState.AuthFinished;
        return Task.FromResult(CurrentState);
    }
}
