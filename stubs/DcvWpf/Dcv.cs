// Stand-in for the DCV streaming client SDK for WPF (DcvWpf): the library entry point.

namespace DcvWpf
{
    public delegate void DcvLogHandler(DateTime time, LogLevel level, string domain, Exception exception, string message,
        params object[] args);

    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// The library's static entry point. The streaming host it connects to runs in process: it accepts any well-formed
    /// endpoint, needs a session token, serves one session at a time and keeps each session's disk in a local folder.
    /// </summary>
    public static class Dcv
    {
        private static readonly object SessionLock = new object();
        private static DcvConnection _runningConnection;

        public static DcvLogHandler LogHandler { get; set; }

        public static string LogDirectory { get; set; }

        internal static bool IsInitialized { get; private set; }

        public static LibraryInformation LibraryInformation { get; } = new LibraryInformation();

        public static void Initialize()
        {
            IsInitialized = true;
            Log(LogLevel.Info, "DCV:main", "DCV client library {0} initialized", LibraryInformation.ClientVersion);
        }

        public static void Deinitialize()
        {
            DcvConnection running;
            lock (SessionLock)
            {
                running = _runningConnection;
                _runningConnection = null;
            }

            running?.Close(DisconnectionReason.UserRequested);
            IsInitialized = false;
            Log(LogLevel.Info, "DCV:main", "DCV client library deinitialized");
        }

        public static Task<DcvConnectResult> ConnectAsync(DcvConfiguration configuration, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return Task.FromCanceled<DcvConnectResult>(cancellationToken);
            }

            if (!IsInitialized)
            {
                throw new InvalidOperationException("The DCV library is not initialized.");
            }

            Log(LogLevel.Info, "DCV:connection", "Connecting to {0}:{1} ({2})", configuration.Host, configuration.Port,
                configuration.Transport);

            if (string.IsNullOrEmpty(configuration.Host) || configuration.Port == 0)
            {
                return Task.FromResult(Failure(ConnectionFailureReason.ServerUnreachable));
            }

            if (string.IsNullOrEmpty(configuration.AuthToken))
            {
                return Task.FromResult(Failure(ConnectionFailureReason.InvalidSessionToken));
            }

            DcvConnection connection;
            lock (SessionLock)
            {
                if (_runningConnection != null && _runningConnection.IsConnected)
                {
                    return Task.FromResult(Failure(ConnectionFailureReason.ConnectionFunctionCalledWithRunningSession));
                }

                connection = new DcvConnection(configuration);
                _runningConnection = connection;
            }

            connection.Open();
            Log(LogLevel.Info, "DCV:connection", "Connected to {0}:{1}, session {2}", configuration.Host,
                configuration.Port, configuration.SessionID);
            return Task.FromResult(new DcvConnectResult(connection, ConnectionFailureReason.NoError));
        }

        /// <summary>
        /// Returns the endpoints that answer: with the host in process, every endpoint whose target is a well-formed
        /// "host:port" does.
        /// </summary>
        public static Task<ProbeEndpoint[]> ProbeEndpointsAsync(ProbeEndpoint[] endpoints, int timeoutMs)
        {
            // This stub contacts no endpoint and ignores timeoutMs, whereas the real library
            // probes each endpoint over the network. Here a target passes only as text: "h:8443"
            // passes, while ":8443" (no host before the colon), "h:0" and "h:70000" (outside the
            // ushort range) do not.
            var reachable = (endpoints ?? Array.Empty<ProbeEndpoint>()).Where(IsWellFormed).ToArray();
            Log(LogLevel.Debug, "DCV:probe", "{0} of {1} endpoints reachable", reachable.Length, endpoints?.Length ?? 0);
            return Task.FromResult(reachable);
        }

        internal static void Released(DcvConnection connection)
        {
            lock (SessionLock)
            {
                if (ReferenceEquals(_runningConnection, connection))
                {
                    _runningConnection = null;
                }
            }
        }

        internal static void Log(LogLevel level, string domain, string message, params object[] args)
        {
            LogHandler?.Invoke(DateTime.Now, level, domain, null, message, args);
        }

        private static bool IsWellFormed(ProbeEndpoint endpoint)
        {
            if (endpoint == null || string.IsNullOrWhiteSpace(endpoint.Target))
            {
                return false;
            }

            var separator = endpoint.Target.LastIndexOf(':');
            return separator > 0 && ushort.TryParse(endpoint.Target[(separator + 1)..], out var port) && port > 0;
        }

        private static DcvConnectResult Failure(ConnectionFailureReason reason)
        {
            Log(LogLevel.Error, "DCV:connection", "Connection failed: {0}", reason);
            return new DcvConnectResult(null, reason);
        }
    }
}
