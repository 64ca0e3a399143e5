namespace WorkSpacesClient.Common.Services.UrlLauncher
{
    /// <summary>Opens links outside the client.</summary>
    public interface IUrlLauncher
    {
    }
}
