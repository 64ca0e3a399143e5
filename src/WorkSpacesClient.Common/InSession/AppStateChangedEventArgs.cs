/*
 * Carries one state change to StateChanged listeners: the state just updated, and the on/off value
 * of every state right after that update.
 */
namespace WorkSpacesClient.Common.InSession
{
    public class AppStateChangedEventArgs : EventArgs
    {
        public AppStateChangedEventArgs(WorkspaceAppState updatingState, IReadOnlyDictionary<WorkspaceAppState, bool> currentStates)
        {
            UpdatingState = updatingState;
            CurrentStates = currentStates;
        }

        public WorkspaceAppState UpdatingState { get; }

        public IReadOnlyDictionary<WorkspaceAppState, bool> CurrentStates { get; }
    }
}
