/*
 * Parameterless, void callback type for signalling that a server started.
 */
namespace WorkSpacesClient.Windows.ipc;

public delegate void ServerStarted();
