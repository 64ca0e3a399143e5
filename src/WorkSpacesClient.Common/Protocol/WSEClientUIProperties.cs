namespace WorkSpacesClient.Common.Protocol
{
    /// <summary>The session windows handed to the PCoIP WSE layer when the topology changes.</summary>
    public struct WSEClientUIProperties
    {
        public IntPtr[] WindowHandles;
    }
}
