using WorkSpacesClient.Common.Entity;

namespace WorkSpacesClient.Common.InSession
{
    /// <summary>Where the client goes when a streaming session ends.</summary>
    public interface IInSessionRouter
    {
        void NavigateToSessionEnded(DisconnectReason reason, string reasonDetail);

        void NavigateToWorkspaceStatus();
    }
}
