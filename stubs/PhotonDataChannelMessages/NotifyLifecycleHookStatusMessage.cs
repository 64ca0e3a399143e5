// Stand-in for the workspace data-channel message types (Thrift-generated PhotonDataChannelMessages): session-script status.
namespace Photon.DataChannel.Messages
{
    public class NotifyLifecycleHookStatusMessage : StatusMessage
    {
        public NotifyLifecycleHookStatusMessage() : base("hookStatus")
        {
        }

        public LifecycleHookStatus HookStatus
        {
            get => (LifecycleHookStatus)Status;
            set => Status = (int)value;
        }

        public override string ToString() => $"NotifyLifecycleHookStatusMessage(HookStatus: {HookStatus})";
    }
}
