// Stands in for the WSP SDK binding's topology mapper: client topologies to CGCL screens and back.
using System.Drawing;
using System.Runtime.InteropServices;
using WorkSpacesClient.Common.Protocol;

namespace WorkSpacesClient.Binding.Windows.Highlander
{
    public static class HighlanderTopologyMapper
    {
        public static CGCLScreen[] MapTopologiesToWsp(List<Topology> topologies)
        {
            return (topologies ?? new List<Topology>()).Select(topology => new CGCLScreen
            {
                x = topology.ScreenArea.X,
                y = topology.ScreenArea.Y,
                width = topology.ScreenArea.Width,
                height = topology.ScreenArea.Height,
                rotation = ToDegrees(topology.Rotation)
            }).ToArray();
        }

        public static List<Topology> MapCgclScreenLayoutToTopologies(IntPtr screenLayout)
        {
            var topologies = new List<Topology>();
            if (screenLayout == IntPtr.Zero)
            {
                return topologies;
            }

            var layout = Marshal.PtrToStructure<NativeScreenLayout>(screenLayout);
            var size = Marshal.SizeOf<NativeScreen>();
            for (var i = 0; i < layout.number_of_screens; i++)
            {
                var screen = Marshal.PtrToStructure<NativeScreen>(layout.screens + i * size);
                topologies.Add(new Topology
                {
                    ScreenArea = new Rectangle(screen.x, screen.y, screen.width, screen.height),
                    IsPrimary = i == 0,
                    Rotation = ToRotation(screen.rotation)
                });
            }

            return topologies;
        }

        public static List<CGCLFrameBuffer> MapBufferListFromCGCLFrameBufferArray(IntPtr frameBuffers, int count)
        {
            var size = Marshal.SizeOf<NativeFrameBuffer>();
            var buffers = new List<CGCLFrameBuffer>();
            if (frameBuffers == IntPtr.Zero)
            {
                return buffers;
            }

            for (var i = 0; i < count; i++)
            {
                buffers.Add(new CGCLFrameBuffer(frameBuffers + i * size, false));
            }

            return buffers;
        }

        internal static int ToDegrees(ScreenRotation rotation)
        {
            switch (rotation)
            {
                case ScreenRotation.Portrait:
                    return 90;
                case ScreenRotation.LandscapeFlipped:
                    return 180;
                case ScreenRotation.PortraitFlipped:
                    return 270;
                default:
                    return 0;
            }
        }

        internal static ScreenRotation ToRotation(int degrees)
        {
            switch (degrees)
            {
                case 90:
                    return ScreenRotation.Portrait;
                case 180:
                    return ScreenRotation.LandscapeFlipped;
                case 270:
                    return ScreenRotation.PortraitFlipped;
                default:
                    return ScreenRotation.Landscape;
            }
        }
    }
}
