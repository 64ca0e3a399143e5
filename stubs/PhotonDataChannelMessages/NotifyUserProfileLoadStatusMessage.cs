// Stand-in for the workspace data-channel message types (Thrift-generated PhotonDataChannelMessages): user-profile load status.
namespace Photon.DataChannel.Messages
{
    public class NotifyUserProfileLoadStatusMessage : StatusMessage
    {
        public NotifyUserProfileLoadStatusMessage() : base("userProfileLoadStatus")
        {
        }

        public UserProfileLoadStatus UserProfileLoadStatus
        {
            get => (UserProfileLoadStatus)Status;
            set => Status = (int)value;
        }

        public override string ToString() => $"NotifyUserProfileLoadStatusMessage(UserProfileLoadStatus: {UserProfileLoadStatus})";
    }
}
