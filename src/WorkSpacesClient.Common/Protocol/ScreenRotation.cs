/*
 * The four orientations a Topology can report; Landscape, the first, is the default.
 */
namespace WorkSpacesClient.Common.Protocol
{
    public enum ScreenRotation
    {
        Landscape,
        Portrait,
        LandscapeFlipped,
        PortraitFlipped
    }
}
