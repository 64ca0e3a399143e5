// Stand-in for the DCV streaming client SDK for WPF (DcvWpf): the outcome of Dcv.ConnectAsync.
namespace DcvWpf
{
    public enum ConnectionFailureReason
    {
        NoError,
        TransportError,
        ServerUnreachable,
        InvalidSessionToken,
        SessionNotFound,
        ConnectionFunctionCalledWithRunningSession,
        GeneralFailure
    }

    public sealed class DcvConnectResult
    {
        internal DcvConnectResult(IDcvConnection connection, ConnectionFailureReason connectionFailureReason)
        {
            Connection = connection;
            ConnectionFailureReason = connectionFailureReason;
        }

        public IDcvConnection Connection { get; }

        public ConnectionFailureReason ConnectionFailureReason { get; }
    }
}
