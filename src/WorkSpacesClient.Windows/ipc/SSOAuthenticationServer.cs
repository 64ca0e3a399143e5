using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using Thrift;
using Thrift.Protocol;
using Thrift.Server;
using Thrift.Transport;
using Thrift.Transport.Server;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Windows.ipc.model;

namespace WorkSpacesClient.Windows.ipc;

/// <summary>
/// Serves <see cref="SSOAuthenticationService"/> on a local named pipe, so that the client instance the identity
/// provider's redirect starts can hand the sign-in answer to the instance that waits for it.
/// </summary>
public class SSOAuthenticationServer
{
    private readonly string _pipeName;
    private readonly SSOAuthenticationService.IAsync _handler;
    /// <summary>
    /// Cancelled by Stop when no caller is connected, or by CallerLeft once Stop has been asked
    /// for. Cancel is called outside the lock, and a second call has no further effect.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource = new();
    private readonly object _lock = new();
    private TSimpleAsyncServer _server;
    /// <summary>
    /// True from a caller's context creation until its deletion. It tells Stop to leave cancelling
    /// to CallerLeft.
    /// </summary>
    private bool _serving;
    /// <summary>
    /// Once set it is never cleared, so any caller that leaves after Stop ends serving.
    /// </summary>
    private bool _stopRequested;

    public SSOAuthenticationServer(string pipeName, SSOAuthenticationService.IAsync handler)
    {
        _pipeName = pipeName;
        _handler = handler;
    }

    public event ServerStarted ServerStarted;

    /// <summary>Listens on the pipe and serves callers, off the calling thread, until <see cref="Stop"/>.</summary>
    public async Task Start()
    {
        // Remote pipe clients are refused. The last argument of 1 lets one caller connect at a
        // time.
        var transport = new TNamedPipeServerTransport(_pipeName, new TConfiguration(), NamedPipeServerFlags.OnlyLocalClients, 1);
        _server = new TSimpleAsyncServer(new SSOAuthenticationService.AsyncProcessor(_handler), transport,
            new TBinaryProtocol.Factory(), new TBinaryProtocol.Factory(), NullLoggerFactory.Instance);
        // Tracks callers so that Stop does not cut off a reply that is still being sent.
        _server.SetEventHandler(new ServeEventHandler(this));
        Log.Info("Starting SSO authentication server on pipe {0}", _pipeName);
        // Thrift's serve loop logs a pipe it cannot create and tries again: creating it once here ends Start with that failure
        new NamedPipeServerStream(_pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous).Dispose();
        // The returned task completes only when the serve loop ends, after cancellation or on
        // failure.
        await Task.Run(() => _server.ServeAsync(_cancellationTokenSource.Token)).ConfigureAwait(false);
    }

    /// <summary>
    /// Ends serving: the cancelled accept closes the pipe (closing it here too races that close). A caller being
    /// served gets its reply first: the server then stops when that caller leaves.
    /// </summary>
    public void Stop()
    {
        // Stop and CallerLeft read each other's flag under this lock, so a caller leaving between
        // the check and the set cannot leave the server running.
        lock (_lock)
        {
            _stopRequested = true;
            if (_serving)
            {
                return;
            }
        }
        _cancellationTokenSource.Cancel();
    }

    private void CallerArrived()
    {
        lock (_lock)
        {
            _serving = true;
        }
    }

    private void CallerLeft()
    {
        lock (_lock)
        {
            _serving = false;
            if (!_stopRequested)
            {
                return;
            }
        }
        _cancellationTokenSource.Cancel();
    }

    private sealed class ServeEventHandler : ITServerEventHandler
    {
        private readonly SSOAuthenticationServer _owner;

        public ServeEventHandler(SSOAuthenticationServer owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Raised once the serve loop is running, before the first caller is accepted.
        /// </summary>
        public Task PreServeAsync(CancellationToken cancellationToken)
        {
            _owner.ServerStarted?.Invoke();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Nothing is kept per caller, so the context is null.
        /// </summary>
        public Task<object> CreateContextAsync(TProtocol input, TProtocol output, CancellationToken cancellationToken)
        {
            _owner.CallerArrived();
            return Task.FromResult<object>(null);
        }

        public Task DeleteContextAsync(object serverContext, TProtocol input, TProtocol output, CancellationToken cancellationToken)
        {
            _owner.CallerLeft();
            return Task.CompletedTask;
        }

        public Task ProcessContextAsync(object serverContext, TTransport transport, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }
    }
}
