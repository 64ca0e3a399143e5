using WorkSpacesClient.Common.Protocol;

namespace WorkSpacesClient.Common.InSession.Highlander
{
    /// <summary>
    /// The calls and codes of the WSP (Highlander) client SDK the protocol adapter needs, behind an interface
    /// so the platform supplies its native binding.
    /// </summary>
    public interface IHighlanderWrapper
    {
        int CONNECTED { get; }

        int HOST_STATE_CODE_READY { get; }

        int CONTENT_SESSION_LOST { get; }

        int DISCONNECTED_ERROR { get; }

        void cgcl_disconnect();

        void request_size(int width, int height);

        void send_key(int key, int isKeyPressed);

        void send_mouse_button(int x, int y, int index, int is_press);

        void send_mouse_position(int x, int y);

        void request_screen_layout(List<Topology> topologies);

        void send_mouse_scroll(int x, int y);

        bool set_option(string name, string value);

        void set_log_level(int logLevel);

        void set_keyboard_language(string language);

        void release_frame_buffer(int index);

        uint get_session_rtt();

        int send_reconnect_acknowledgement();
    }
}
