namespace WorkSpacesClient.Common.Services.Utilities
{
    /// <summary>Helpers for the links the client builds.</summary>
    public static class UriUtilities
    {
    }
}
