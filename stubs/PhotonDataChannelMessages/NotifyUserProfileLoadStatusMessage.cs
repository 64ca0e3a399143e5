// Stand-in for the workspace data-channel message types (Thrift-generated PhotonDataChannelMessages): user-profile load status.
using Thrift.Protocol;
using Thrift.Protocol.Entities;
using Thrift.Protocol.Utilities;

namespace Photon.DataChannel.Messages
{
    public class NotifyUserProfileLoadStatusMessage : TBase
    {
        public UserProfileLoadStatus UserProfileLoadStatus { get; set; }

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

                    if (field.ID == 1 && field.Type == TType.I32)
                    {
                        UserProfileLoadStatus = (UserProfileLoadStatus)await iprot.ReadI32Async(cancellationToken);
                    }
                    else
                    {
                        await TProtocolUtil.SkipAsync(iprot, field.Type, cancellationToken);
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
                await oprot.WriteStructBeginAsync(new TStruct(nameof(NotifyUserProfileLoadStatusMessage)), cancellationToken);
                await oprot.WriteFieldBeginAsync(new TField("userProfileLoadStatus", TType.I32, 1), cancellationToken);
                await oprot.WriteI32Async((int)UserProfileLoadStatus, cancellationToken);
                await oprot.WriteFieldEndAsync(cancellationToken);
                await oprot.WriteFieldStopAsync(cancellationToken);
                await oprot.WriteStructEndAsync(cancellationToken);
            }
            finally
            {
                oprot.DecrementRecursionDepth();
            }
        }

        public override string ToString() => $"NotifyUserProfileLoadStatusMessage(UserProfileLoadStatus: {UserProfileLoadStatus})";
    }
}
