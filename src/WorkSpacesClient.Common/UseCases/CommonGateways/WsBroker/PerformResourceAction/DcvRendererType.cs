/*
 * The DCV renderer choice: automatic, software or hardware.
 */
namespace WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction
{
    public enum DcvRendererType
    {
        Auto,
        Software,
        Hardware
    }
}
