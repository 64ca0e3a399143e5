namespace WorkSpacesClient.Common.InSession.Plugins
{
    /// <summary>
    /// WSP plugin kinds; each value is also the plugin's virtual channel id.
    /// </summary>
    public enum PluginType
    {
        Clipboard = 1,
        Printer = 2,
        TimeZone = 3,
        VideoIn = 6,
        Usb = 7,
        USBRemoter = Usb,
        Mmr = 8,
        AudioIn = 11,
        SmartCard = 13
    }
}
