// Stand-in for the DCV streaming client SDK for WPF (DcvWpf): an established streaming session.
namespace DcvWpf
{
    public enum DisconnectionReason
    {
        None,
        ClosedByDcvServer,
        UserRequested,
        EndpointClosed,
        WatchdogTimeout,
        IdleClientClosed
    }

    public sealed class DisconnectEventArgs : EventArgs
    {
        public DisconnectEventArgs(DisconnectionReason disconnectionReason)
        {
            DisconnectionReason = disconnectionReason;
        }

        public DisconnectionReason DisconnectionReason { get; }
    }

    public interface IDcvConnection
    {
        event EventHandler<DisconnectEventArgs> Disconnected;

        bool IsConnected { get; }

        string ClientExtensionData { get; }

        ConnectionInfo Info { get; }

        DisplayComponent Display { get; }

        InputComponent Input { get; }

        IAudioComponent Audio { get; }

        IStreamingComponent Webcam { get; }

        IFileStorageComponent FileStorage { get; }

        Task DisconnectAsync();
    }
}
