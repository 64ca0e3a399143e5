namespace WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction
{
    /// <summary>The transport the broker prefers for a DCV session.</summary>
    public enum DcvTransportType
    {
        Auto,
        Quic,
        QuicReliable,
        Point2Point,
        Tcp
    }
}
