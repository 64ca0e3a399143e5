/*
 * Exposes the native Highlander binding through IHighlanderWrapper. Every member forwards to the
 * static HighlanderWrapper, so all instances share one native state. Only the screen layout,
 * scroll and round-trip-time members change data on the way.
 */
using System.Collections.Generic;
using WorkSpacesClient.Binding.Windows.Highlander;
using WorkSpacesClient.Common.InSession.Highlander;
using WorkSpacesClient.Common.Protocol;

namespace WorkSpacesClient.Windows.InSession.Highlander
{
    /// <summary>
    /// Windows native integration.
    /// </summary>
    internal class WindowsHighlanderWrapper : IHighlanderWrapper
    {
        public int CONNECTED
        {
            get => HighlanderWrapper.CONNECTED;
        }

        public int HOST_STATE_CODE_READY
        {
            get => HighlanderWrapper.HOST_STATE_CODE_READY;
        }

        /// <summary>
        /// Maps to the binding's CONTENT_LOST constant, under a different name.
        /// </summary>
        public int CONTENT_SESSION_LOST
        {
            get => HighlanderWrapper.CONTENT_LOST;
        }

        /// <summary>
        /// Maps to the binding's CONTENT_DISCONNECTED_ERROR constant.
        /// </summary>
        public int DISCONNECTED_ERROR
        {
            get => HighlanderWrapper.CONTENT_DISCONNECTED_ERROR;
        }

        public void cgcl_disconnect()
        {
            HighlanderWrapper.cgcl_disconnect();
        }

        public void request_size(int width, int height)
        {
            HighlanderWrapper.request_size(width, height);
        }

        public void send_key(int key, int isKeyPressed)
        {
            HighlanderWrapper.send_key(key, isKeyPressed);
        }

        public void send_mouse_button(int x, int y, int index, int is_press)
        {
            HighlanderWrapper.send_mouse_button(x, y, index, is_press);
        }

        public void send_mouse_position(int x, int y)
        {
            HighlanderWrapper.send_mouse_position(x, y);
        }

        /// <summary>
        /// number_of_screens is taken from the list count, so it matches the array built from the
        /// same list. Flags are always zero.
        /// </summary>
        public void request_screen_layout(List<Topology> topologies)
        {
            var layout = new CGCLScreenLayout
            {
                number_of_screens = (uint)topologies.Count,
                flags = 0,
                screens = HighlanderTopologyMapper.MapTopologiesToWsp(topologies)
            };

            HighlanderWrapper.request_screen_layout(layout);
        }

        public void send_mouse_scroll(int x, int y)
        {
            // Only the vertical delta is forwarded, with 0 in the first argument. A zero delta
            // sends nothing at all.
            if (y != 0) // send non-zero delta only.
            {
                HighlanderWrapper.send_mouse_scroll(0, y);
            }
        }

        public bool set_option(string name, string value)
        {
            return HighlanderWrapper.set_option(name, value);
        }

        /// <summary>
        /// Setting these binding properties changes the native log level and keyboard language for
        /// the whole process.
        /// </summary>
        public void set_log_level(int logLevel)
        {
            HighlanderWrapper.log_level = logLevel;
        }

        public void set_keyboard_language(string language)
        {
            HighlanderWrapper.keyboard_language = language;
        }

        public void release_frame_buffer(int index)
        {
            HighlanderWrapper.release_frame_buffer(index);
        }

        /// <summary>
        /// Fills a fresh metrics structure and returns its mean round-trip time. Convert.ToUInt32
        /// throws OverflowException for values outside the uint range.
        /// </summary>
        public uint get_session_rtt()
        {
            var metrics = new CGCLMetrics();
            HighlanderWrapper.get_metrics(metrics);
            return System.Convert.ToUInt32(metrics.mean_rtt);
        }

        public int send_reconnect_acknowledgement()
        {
            return HighlanderWrapper.send_reconnect_acknowledgement();
        }
    }
}
