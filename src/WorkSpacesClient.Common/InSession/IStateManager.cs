namespace WorkSpacesClient.Common.InSession
{
    /// <summary>Which of the application's states (in session, session finished, logging off) are on.</summary>
    public interface IStateManager : IAppState
    {
        IReadOnlyDictionary<WorkspaceAppState, bool> WorkspaceAppStates { get; }

        event EventHandler<AppStateChangedEventArgs> StateChanged;
    }
}
