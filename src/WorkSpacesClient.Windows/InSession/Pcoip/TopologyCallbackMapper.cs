/*
 * Converts display layouts between the client's Topology list and the PCoIP core's native display
 * structs, in both directions. Reading walks numDisplays structs laid out back to back in native
 * memory. Writing builds a managed array with one struct per topology. The two rotation maps are
 * inverses for the four named rotations; any other value maps to no rotation one way and to
 * Landscape the other.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using WorkSpacesClient.Binding.Windows.PCoIP;
using WorkSpacesClient.Common.Protocol;

namespace InSession.Pcoip
{
    public static class TopologyCallbackMapper
    {
        public static List<Topology> MapPointerToTopologies(uint numDisplays, IntPtr topologyPointer)
        {
            var topologies = new List<Topology>();
            // Stride between elements: display i starts at topologyPointer + i * size, so for a
            // struct size s the third display starts at byte 2s.
            var size = Marshal.SizeOf<sPCOIP_CLIENT_DISPLAY_TOPOLOGY>();
            // A numDisplays of zero gives an empty list, and the pointer is never read.
            for (var i = 0; i < numDisplays; i++)
            {
                var display = Marshal.PtrToStructure<sPCOIP_CLIENT_DISPLAY_TOPOLOGY>(topologyPointer + i * size);
                // A display whose top-left corner is at (0, 0) is marked primary, so the position
                // alone decides it and a layout with no display at the origin has no primary.
                topologies.Add(new Topology
                {
                    ScreenArea = new Rectangle(display.x, display.y, display.width, display.height),
                    IsPrimary = display.x == 0 && display.y == 0,
                    Rotation = MapPcoipRotationToRotation(display.rotation)
                });
            }

            return topologies;
        }

        public static sPCOIP_CLIENT_DISPLAY_TOPOLOGY[] MapTopologiesToPcoip(List<Topology> topologies)
        {
            // Only the rectangle and the rotation reach the native struct; IsPrimary, DpiX and
            // DpiY of each topology are not carried over.
            var displays = new sPCOIP_CLIENT_DISPLAY_TOPOLOGY[topologies.Count];
            for (var i = 0; i < topologies.Count; i++)
            {
                var area = topologies[i].ScreenArea;
                displays[i] = new sPCOIP_CLIENT_DISPLAY_TOPOLOGY
                {
                    x = area.X,
                    y = area.Y,
                    width = area.Width,
                    height = area.Height,
                    rotation = MapRotationToPcoipRotation(topologies[i].Rotation)
                };
            }

            return displays;
        }

        /// <summary>
        /// Landscape and any unlisted value map to no rotation.
        /// </summary>
        public static PCoIPClientDisplayRotation MapRotationToPcoipRotation(ScreenRotation rotation)
        {
            switch (rotation)
            {
                case ScreenRotation.Portrait:
                    return PCoIPClientDisplayRotation.PCOIP_CLIENT_DISPLAY_ROTATION_90;
                case ScreenRotation.LandscapeFlipped:
                    return PCoIPClientDisplayRotation.PCOIP_CLIENT_DISPLAY_ROTATION_180;
                case ScreenRotation.PortraitFlipped:
                    return PCoIPClientDisplayRotation.PCOIP_CLIENT_DISPLAY_ROTATION_270;
                default:
                    return PCoIPClientDisplayRotation.PCOIP_CLIENT_DISPLAY_ROTATION_NONE;
            }
        }

        /// <summary>
        /// Reverse of the map above; native values other than 90, 180 and 270 are read as
        /// Landscape.
        /// </summary>
        private static ScreenRotation MapPcoipRotationToRotation(PCoIPClientDisplayRotation rotation)
        {
            switch (rotation)
            {
                case PCoIPClientDisplayRotation.PCOIP_CLIENT_DISPLAY_ROTATION_90:
                    return ScreenRotation.Portrait;
                case PCoIPClientDisplayRotation.PCOIP_CLIENT_DISPLAY_ROTATION_180:
                    return ScreenRotation.LandscapeFlipped;
                case PCoIPClientDisplayRotation.PCOIP_CLIENT_DISPLAY_ROTATION_270:
                    return ScreenRotation.PortraitFlipped;
                default:
                    return ScreenRotation.Landscape;
            }
        }
    }
}
