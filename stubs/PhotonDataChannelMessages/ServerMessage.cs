// Stand-in for the workspace data-channel message types (Thrift-generated PhotonDataChannelMessages): a message from the workspace.
using Thrift.Protocol;
using Thrift.Protocol.Entities;
using Thrift.Protocol.Utilities;

namespace Photon.DataChannel.Messages
{
    /// <summary>
    /// Unlike the Thrift-generated class, this stub overrides neither Equals nor GetHashCode, so
    /// two messages with the same fields compare unequal.
    /// </summary>
    public class ServerMessage : TBase
    {
        public ServerMessageType MessageType { get; set; }

        public NotifyLifecycleHookStatusMessage NotifyLifecycleHookStatusMessage { get; set; }

        public NotifyUserProfileLoadStatusMessage NotifyUserProfileLoadStatusMessage { get; set; }

        public async Task ReadAsync(TProtocol iprot, CancellationToken cancellationToken)
        {
            iprot.IncrementRecursionDepth();
            try
            {
                await iprot.ReadStructBeginAsync(cancellationToken);
                while (true)
                {
                    var field = await iprot.ReadFieldBeginAsync(cancellationToken);
                    if (field.Type == TType.Stop)
                    {
                        break;
                    }

                    switch (field.ID)
                    {
                        case 1 when field.Type == TType.I32:
                            MessageType = (ServerMessageType)await iprot.ReadI32Async(cancellationToken);
                            break;
                        case 2 when field.Type == TType.Struct:
                            NotifyLifecycleHookStatusMessage = new NotifyLifecycleHookStatusMessage();
                            await NotifyLifecycleHookStatusMessage.ReadAsync(iprot, cancellationToken);
                            break;
                        case 3 when field.Type == TType.Struct:
                            NotifyUserProfileLoadStatusMessage = new NotifyUserProfileLoadStatusMessage();
                            await NotifyUserProfileLoadStatusMessage.ReadAsync(iprot, cancellationToken);
                            break;
                        default:
                            await TProtocolUtil.SkipAsync(iprot, field.Type, cancellationToken);
                            break;
                    }

                    await iprot.ReadFieldEndAsync(cancellationToken);
                }

                await iprot.ReadStructEndAsync(cancellationToken);
            }
            finally
            {
                iprot.DecrementRecursionDepth();
            }
        }

        public async Task WriteAsync(TProtocol oprot, CancellationToken cancellationToken)
        {
            oprot.IncrementRecursionDepth();
            try
            {
                await oprot.WriteStructBeginAsync(new TStruct(nameof(ServerMessage)), cancellationToken);
                await oprot.WriteFieldBeginAsync(new TField("messageType", TType.I32, 1), cancellationToken);
                await oprot.WriteI32Async((int)MessageType, cancellationToken);
                await oprot.WriteFieldEndAsync(cancellationToken);
                if (NotifyLifecycleHookStatusMessage != null)
                {
                    await oprot.WriteFieldBeginAsync(new TField("notifyLifecycleHookStatusMessage", TType.Struct, 2), cancellationToken);
                    await NotifyLifecycleHookStatusMessage.WriteAsync(oprot, cancellationToken);
                    await oprot.WriteFieldEndAsync(cancellationToken);
                }

                if (NotifyUserProfileLoadStatusMessage != null)
                {
                    await oprot.WriteFieldBeginAsync(new TField("notifyUserProfileLoadStatusMessage", TType.Struct, 3), cancellationToken);
                    await NotifyUserProfileLoadStatusMessage.WriteAsync(oprot, cancellationToken);
                    await oprot.WriteFieldEndAsync(cancellationToken);
                }

                await oprot.WriteFieldStopAsync(cancellationToken);
                await oprot.WriteStructEndAsync(cancellationToken);
            }
            finally
            {
                oprot.DecrementRecursionDepth();
            }
        }

        public override string ToString() =>
            $"ServerMessage(MessageType: {MessageType}, NotifyLifecycleHookStatusMessage: {NotifyLifecycleHookStatusMessage}, " +
            $"NotifyUserProfileLoadStatusMessage: {NotifyUserProfileLoadStatusMessage})";
    }
}
