namespace WorkSpacesClient.Common.InSession.Highlander
{
    /// <summary>Tells whether the generally available WSP client applies to a workspace.</summary>
    public interface IWspGAChecker
    {
    }
}
