/*
 * The two shape kinds a pointer callback reports, colour and monochrome.
 */
namespace WorkSpacesClient.Common.Protocol.ProtocolAdapter
{
    public enum ShapeDataType
    {
        KPointerCallbackInvokedShapeTypeColor,
        KPointerCallbackInvokedShapeTypeMonochrome
    }
}
