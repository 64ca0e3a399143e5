/*
 * Lists the states StateManager tracks, each held as an on/off flag.
 */
namespace WorkSpacesClient.Common.InSession
{
    public enum WorkspaceAppState
    {
        InSession,
        SessionFinished,
        Logoff
    }
}
