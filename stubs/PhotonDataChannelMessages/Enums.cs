// Stand-in for the workspace data-channel message types (Thrift-generated PhotonDataChannelMessages): the enums.
namespace Photon.DataChannel.Messages
{
    public enum ServerMessageType
    {
        LifecycleHookStatus = 1,
        UserProfileLoadStatus = 2
    }

    public enum LifecycleHookStatus
    {
        Completed = 1,
        Executing = 2,
        TimedOut = 3,
        Failed = 4
    }

    public enum UserProfileLoadStatus
    {
        Completed = 1,
        Loading = 2,
        Completedhavingerrors = 3,
        Failed = 4
    }
}
