/*
 * The DCV decoder choice: automatic or software.
 */
namespace WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction
{
    public enum DcvDecoderType
    {
        Auto,
        Software
    }
}
