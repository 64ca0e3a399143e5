/*
 * Keeps one process-wide channel component that receives Thrift JSON messages from the remote
 * session, decodes each into a ServerMessage and hands lifecycle-hook and profile-load statuses to
 * whatever callbacks are assigned. GetInstance creates the instance lazily, and its constructor
 * builds and subscribes the component. When the channel closes, the handlers are removed and a
 * fresh component is built. The callback fields stay on the singleton throughout, so listeners
 * keep getting messages after a rebuild without subscribing again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DcvWpf;
using Photon.DataChannel.Messages;
using Thrift.Protocol;
using Thrift.Transport.Client;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Windows.InSession.DataChannel;

internal class WorkSpacesWindowsDataChannel
{
    /// <summary>
    /// Name the component is created with; every rebuild after a close reuses this same name.
    /// </summary>
    private static readonly ChannelName channelName = new("photon", "PhotonMessageChannel");

    private static readonly object InstanceCreationLock = new();

    /// <summary>
    /// Set once, under InstanceCreationLock, and never cleared.
    /// </summary>
    private static WorkSpacesWindowsDataChannel _instance;

    private WorkSpacesWindowsDataChannel() => InitializeDataChannel();

    public CustomComponent DataChannel { get; set; }

    /// <summary>
    /// A plain delegate field: assigning with = replaces any earlier listener, while += adds one.
    /// </summary>
    public Action<NotifyLifecycleHookStatusMessage> NotifyLifeCycleHookStatusReceived;

    public Action<NotifyUserProfileLoadStatusMessage> NotifyUserProfileLoadStatusReceived;

    private void InitializeDataChannel()
    {
        // Replacing DataChannel here drops this object's reference to the previous component,
        // which OnChannelClosed has already unhooked.
        DataChannel = new CustomComponent(channelName, new CustomComponentConfiguration
        {
            AutoConnect = true
        });


        DataChannel.MessageReceived += OnDataRecieved;
        DataChannel.Opened += OnChannelOpened;
        DataChannel.Closed += OnChannelClosed;
    }

    public static WorkSpacesWindowsDataChannel GetInstance()
    {
        lock (InstanceCreationLock)
        {
            return _instance ??= new WorkSpacesWindowsDataChannel();
        }
    }

    private void OnChannelOpened()
    {
        Log.Info("WorkSpaces Data Channel Opened");
    }

    private void OnChannelClosed()
    {
        Log.Info("WorkSpaces Data Channel Closed.");
        // Handlers come off the closed component first, so it no longer calls back into this
        // object before the replacement is subscribed.
        DataChannel.MessageReceived -= OnDataRecieved;
        DataChannel.Opened -= OnChannelOpened;
        DataChannel.Closed -= OnChannelClosed;

        // Resubscribe the component if we closed it for any reason
        InitializeDataChannel();
    }

    private void OnDataRecieved(byte[] payload)
    {
        var protocol = new TJsonProtocol(new TMemoryBufferTransport(payload, new Thrift.TConfiguration()));
        var serverMessage = new ServerMessage();

        using (var source = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
        {
            // Decoding blocks this handler for up to 10 seconds. On timeout, Wait throws
            // OperationCanceledException. A read failure surfaces from Wait as an
            // AggregateException. In either case no callback runs for that payload.
            serverMessage.ReadAsync(protocol, source.Token).Wait(source.Token);
        }
        Log.Info($"WorkSpaces Data Channel Message Received. Message Type: {serverMessage.MessageType}");
        switch (serverMessage.MessageType)
        {
            case ServerMessageType.LifecycleHookStatus:
                Log.Info( $"NotifyLifecycleHookStatus Message received from the Data Channel. Message: {serverMessage.NotifyLifecycleHookStatusMessage}");
                // Task.Run keeps listener work off the receive handler. With no listener assigned,
                // the message is logged and dropped.
                Task.Run(() => NotifyLifeCycleHookStatusReceived?.Invoke(serverMessage.NotifyLifecycleHookStatusMessage));
                break;

            case ServerMessageType.UserProfileLoadStatus:
                Log.Info( $"NotifyUserProfileLoadStatus Message received from the Data Channel. Message: {serverMessage.NotifyUserProfileLoadStatusMessage}");
                Task.Run(() => NotifyUserProfileLoadStatusReceived?.Invoke(serverMessage.NotifyUserProfileLoadStatusMessage));
                break;

            default:
                Log.Info( $"Received message of type: {serverMessage.MessageType}. Ignoring this as it is not supported on the WorkSpaces client");
                break;
        }
    }
}
