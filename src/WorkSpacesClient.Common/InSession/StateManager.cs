/*
 * Holds an on/off flag for each WorkspaceAppState under a lock and raises StateChanged after every
 * update with a copy of all flags.
 */
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Common.InSession
{
    public class StateManager : IStateManager
    {
        /// <summary>
        /// Every enum value starts as false, so the map always holds all states.
        /// </summary>
        private readonly Dictionary<WorkspaceAppState, bool> _states =
            Enum.GetValues<WorkspaceAppState>().ToDictionary(state => state, _ => false);

        private readonly object _lock = new object();

        public IReadOnlyDictionary<WorkspaceAppState, bool> WorkspaceAppStates
        {
            get
            {
                lock (_lock)
                {
                    // Returns a copy, so readers never see later writes.
                    return new Dictionary<WorkspaceAppState, bool>(_states);
                }
            }
        }

        public event EventHandler<AppStateChangedEventArgs> StateChanged;

        public void UpdateAppState(WorkspaceAppState state, bool value)
        {
            IReadOnlyDictionary<WorkspaceAppState, bool> snapshot;
            lock (_lock)
            {
                _states[state] = value;
                snapshot = new Dictionary<WorkspaceAppState, bool>(_states);
            }

            Log.Debug($"App state {state} = {value}");
            // Raised outside the lock, even when the value did not change.
            StateChanged?.Invoke(this, new AppStateChangedEventArgs(state, snapshot));
        }
    }
}
