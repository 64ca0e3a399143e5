namespace WorkSpacesClient.Common.Entity
{
    /// <summary>The streaming protocol of a workspace; DCV is the current name of WSP.</summary>
    public enum Protocols
    {
        PCoIP,
        WSP,
        DCV = WSP
    }
}
