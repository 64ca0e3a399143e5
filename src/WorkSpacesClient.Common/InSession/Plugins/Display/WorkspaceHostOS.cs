namespace WorkSpacesClient.Common.InSession.Plugins.Display
{
    /// <summary>The operating system of the workspace the session streams; it decides how keys are sent.</summary>
    public enum WorkspaceHostOS
    {
        Windows,
        Linux
    }
}
