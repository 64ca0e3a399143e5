using System;
using System.Threading;
using System.Threading.Tasks;
using Thrift;
using Thrift.Protocol;
using Thrift.Transport.Client;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Windows.ipc.model;

namespace WorkSpacesClient.Windows.ipc;

/// <summary>
/// The caller's side of <see cref="SSOAuthenticationServer"/>: the client instance the identity provider's redirect
/// starts uses it to pass the sign-in answer to the waiting instance.
/// </summary>
public class SSOAuthenticationClient
{
    private const int ConnectTimeoutMilliseconds = 5000;

    /// <summary>Sends the answer over the pipe named by its state; true when a waiting instance took it.</summary>
    public bool HandOver(string authCode, string authState, string authProvider)
    {
        try
        {
            var state = Task.Run(() => SendAuthenticationDetailsAsync(authState,
                new SSOAuthenticationDetails { AuthCode = authCode, AuthState = authState, AuthProvider = authProvider })).GetAwaiter().GetResult();
            Log.Info("SSO answer handed to the waiting instance: {0}", state);
            return state == SSOAuthenticationServerState.AuthReceived || state == SSOAuthenticationServerState.AuthFinished;
        }
        catch (Exception ex)
        {
            Log.Warning("No instance waits for SSO state {0}: {1}", authState, ex.Message);
            return false;
        }
    }

    public async Task<SSOAuthenticationServerState> SendAuthenticationDetailsAsync(string pipeName, SSOAuthenticationDetails details,
        CancellationToken cancellationToken = default)
    {
        using var transport = new TNamedPipeTransport(pipeName, new TConfiguration(), ConnectTimeoutMilliseconds);
        await transport.OpenAsync(cancellationToken).ConfigureAwait(false);
        using var client = new SSOAuthenticationService.Client(new TBinaryProtocol(transport));
        return await client.SendAuthenticationDetailsAsync(details, cancellationToken).ConfigureAwait(false);
    }
}
