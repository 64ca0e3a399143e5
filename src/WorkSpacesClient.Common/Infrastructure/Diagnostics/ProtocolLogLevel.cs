namespace WorkSpacesClient.Common.Infrastructure.Diagnostics
{
    /// <summary>How much a streaming protocol's own library logs, from nothing to everything.</summary>
    public enum ProtocolLogLevel
    {
        None,
        Error,
        Warning,
        Information,
        Debug,
        Verbose,
        Info = Information,
        Trace = Verbose
    }
}
