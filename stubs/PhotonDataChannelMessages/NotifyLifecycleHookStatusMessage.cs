// Stand-in for the workspace data-channel message types (Thrift-generated PhotonDataChannelMessages): session-script status.
using Thrift.Protocol;
using Thrift.Protocol.Entities;
using Thrift.Protocol.Utilities;

namespace Photon.DataChannel.Messages
{
    public class NotifyLifecycleHookStatusMessage : TBase
    {
        public LifecycleHookStatus HookStatus { get; set; }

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
                        HookStatus = (LifecycleHookStatus)await iprot.ReadI32Async(cancellationToken);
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
                await oprot.WriteStructBeginAsync(new TStruct(nameof(NotifyLifecycleHookStatusMessage)), cancellationToken);
                await oprot.WriteFieldBeginAsync(new TField("hookStatus", TType.I32, 1), cancellationToken);
                await oprot.WriteI32Async((int)HookStatus, cancellationToken);
                await oprot.WriteFieldEndAsync(cancellationToken);
                await oprot.WriteFieldStopAsync(cancellationToken);
                await oprot.WriteStructEndAsync(cancellationToken);
            }
            finally
            {
                oprot.DecrementRecursionDepth();
            }
        }

        public override string ToString() => $"NotifyLifecycleHookStatusMessage(HookStatus: {HookStatus})";
    }
}
