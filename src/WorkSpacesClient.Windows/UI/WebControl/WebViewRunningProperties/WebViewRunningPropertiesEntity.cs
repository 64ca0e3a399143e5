namespace WorkSpacesClient.Windows.UI.WebControl.WebViewRunningProperties
{
    /// <summary>What the client keeps on disk about the web views it runs.</summary>
    public class WebViewRunningPropertiesEntity
    {
    }
}
