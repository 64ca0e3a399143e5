/*
 * Switches one of the application's states on or off.
 */
namespace WorkSpacesClient.Common.InSession
{
    public interface IAppState
    {
        void UpdateAppState(WorkspaceAppState state, bool value);
    }
}
