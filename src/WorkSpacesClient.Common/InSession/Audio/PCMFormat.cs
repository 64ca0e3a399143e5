/*
 * Sample encodings an output audio engine reports through its Format.
 */
namespace WorkSpacesClient.Common.InSession.Audio
{
    public enum PCMFormat
    {
        SIGNED_16,
        SIGNED_24,
        SIGNED_32,
        FLOAT_32
    }
}
