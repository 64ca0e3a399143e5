namespace WorkSpacesClient.Common.InSession
{
    /// <summary>The in-session use case's interactor, handed to the window manager.</summary>
    public class InSessionInteractor
    {
        /// <summary>Set when a rebuild or compute-type change is under way, so the session's end leads to the workspace-status page.</summary>
        public bool WorkspaceChangeRequested { get; set; }
    }
}
