namespace WorkSpacesClient.Common.Entity
{
    /// <summary>A DCV session described directly (Homerun launch), without the broker.</summary>
    public class DcvResourceSummary
    {
    }
}
