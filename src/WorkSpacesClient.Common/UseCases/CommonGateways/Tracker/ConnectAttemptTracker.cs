namespace WorkSpacesClient.Common.UseCases.CommonGateways.Tracker
{
    /// <summary>Counts the attempts to connect to a workspace.</summary>
    public class ConnectAttemptTracker
    {
    }
}
