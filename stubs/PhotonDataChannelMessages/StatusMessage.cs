// Stand-in for the workspace data-channel message types (Thrift-generated PhotonDataChannelMessages): the shape the
// two status notifications share, one i32 status in field 1.
using Thrift.Protocol;
using Thrift.Protocol.Entities;
using Thrift.Protocol.Utilities;

namespace Photon.DataChannel.Messages
{
    /// <summary>
    /// This shared base exists only in the stub: Thrift-generated classes implement TBase directly,
    /// each with its own fields.
    /// </summary>
    public abstract class StatusMessage : TBase
    {
        private readonly string _fieldName;

        protected StatusMessage(string fieldName)
        {
            _fieldName = fieldName;
        }

        protected int Status { get; set; }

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
                        Status = await iprot.ReadI32Async(cancellationToken);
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
                await oprot.WriteStructBeginAsync(new TStruct(GetType().Name), cancellationToken);
                await oprot.WriteFieldBeginAsync(new TField(_fieldName, TType.I32, 1), cancellationToken);
                await oprot.WriteI32Async(Status, cancellationToken);
                await oprot.WriteFieldEndAsync(cancellationToken);
                await oprot.WriteFieldStopAsync(cancellationToken);
                await oprot.WriteStructEndAsync(cancellationToken);
            }
            finally
            {
                oprot.DecrementRecursionDepth();
            }
        }
    }
}
