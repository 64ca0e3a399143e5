namespace WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction
{
    /// <summary>The transport names the broker gives a DCV endpoint (ExtendedDCVEndpoint.transport), upper case.</summary>
    public static class DcvGatewayType
    {
        public const string Tcp = "TCP";
    }
}
