namespace WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction
{
    /// <summary>What a DCV session streams: a personal workspace, or a session of a pool.</summary>
    public enum DcvResourceType
    {
        WorkSpace,
        WorkSpacePool
    }
}
