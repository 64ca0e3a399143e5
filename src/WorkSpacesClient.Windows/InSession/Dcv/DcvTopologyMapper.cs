/*
 * Converts DCV monitor geometry into the protocol's Topology list. It adds one entry per monitor
 * in array order and copies only position and size into ScreenArea.
 */
using System.Collections.Generic;
using System.Drawing;
using DcvWpf;
using WorkSpacesClient.Common.Protocol;
using Monitor = DcvWpf.Monitor;

namespace WorkSpacesClient.Windows.InSession.Dcv
{
    internal static class DcvTopologyMapper
    {
        internal static List<Topology> MapMonitorsToTopology(Monitor[] monitors)
        {
            var topologies = new List<Topology>();

            for (var i = 0; i < monitors.Length; i++)
            {
                // Each (int) cast drops the fractional part toward zero, so 1919.7 becomes 1919
                // and -0.5 becomes 0.
                topologies.Add(new Topology
                {
                    ScreenArea = new Rectangle
                    {
                        X = (int)monitors[i].X,
                        Y = (int)monitors[i].Y,
                        Width = (int)monitors[i].Width,
                        Height = (int)monitors[i].Height
                    }
                });
            }

            return topologies;
        }
    }
}
