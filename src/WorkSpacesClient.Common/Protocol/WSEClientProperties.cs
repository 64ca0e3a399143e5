namespace WorkSpacesClient.Common.Protocol
{
    /// <summary>The session windows handed to the PCoIP WSE layer when the session starts.</summary>
    public struct WSEClientProperties
    {
        public IntPtr[] WindowHandles;
    }
}
