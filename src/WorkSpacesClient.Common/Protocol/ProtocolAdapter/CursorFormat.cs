/*
 * Whether a cursor shape is colour or monochrome; ShapeData carries one.
 */
namespace WorkSpacesClient.Common.Protocol.ProtocolAdapter
{
    public enum CursorFormat
    {
        COLOR,
        MONO
    }
}
