/*
 * States of the SSO authentication server, from pending through received and finished to stopped.
 */
namespace WorkSpacesClient.Windows.ipc.model;

public enum SSOAuthenticationServerState
{
    Pending,
    Started,
    AuthReceived,
    AuthFinished,
    Stopped
}
