namespace WorkSpacesClient.Common.Protocol
{
    /// <summary>
    /// Kind of a device offered for redirection; the device list is shown in this order.
    /// </summary>
    public enum RedirectedDeviceType
    {
        VideoDevice,
        AudioIn,
        Audio,
        Camera,
        Storage,
        Scanner,
        SmartCard,
        Other,
        Hub
    }
}
