/*
 * Holds a width and height pair that its constructor sets and nothing can change.
 */
namespace WorkSpacesClient.Common.InSession.Plugins
{
    public class DesiredResolution
    {
        public int Width { get; }

        public int Height { get; }

        public DesiredResolution(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }
}
