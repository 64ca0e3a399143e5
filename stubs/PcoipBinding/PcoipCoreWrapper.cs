// Stand-in for the PCoIP client SDK binding (SWIG-generated C# wrapper of the native PCoIP client core).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace WorkSpacesClient.Binding.Windows.PCoIP
{
    public static class PcoipCoreWrapper
    {
        private static readonly object Sync = new object();

        private static string _logFilePath;
        private static PCoIPEventLevel _logLevel = PCoIPEventLevel.PCOIP_EVENT_LEVEL_ERROR;
        private static PcoipClientInitData? _initData;

        private static CsCallback_pcoip_client_connection_state _connectionStateCallback;
        private static IntPtr _connectionStateUserArg;
        private static CsCallback_pcoip_client_display_topology _topologyCallback;
        private static IntPtr _topologyUserArg;
        private static CsCallback_pcoip_client_keyboard_state _keyboardStateCallback;
        private static IntPtr _keyboardStateUserArg;
        private static CsCallback_pcoip_client_cursor _cursorCallback;
        private static IntPtr _cursorUserArg;
        private static CsCallback_pcoip_client_usb_device _usbDeviceCallback;
        private static IntPtr _usbDeviceUserArg;

        public static void pcoip_client_log_init(string fileName, string directory, PCoIPEventLevel level)
        {
            Directory.CreateDirectory(directory);
            lock (Sync)
            {
                _logFilePath = Path.Combine(directory, fileName + ".log");
                _logLevel = level;
            }
        }

        public static void pcoip_client_log_level_set(PCoIPEventLevel level)
        {
            lock (Sync)
            {
                _logLevel = level;
            }
        }

        public static void pcoip_client_init(PcoipClientInitData initData)
        {
            lock (Sync)
            {
                _initData = initData;
            }
        }

        public static void pcoip_client_connection_state_callback_register(CsCallback_pcoip_client_connection_state callback, IntPtr userArg)
        {
            lock (Sync)
            {
                _connectionStateCallback = callback;
                _connectionStateUserArg = userArg;
            }
        }

        public static void pcoip_client_display_topology_callback_register(CsCallback_pcoip_client_display_topology callback, IntPtr userArg)
        {
            lock (Sync)
            {
                _topologyCallback = callback;
                _topologyUserArg = userArg;
            }
        }

        public static void pcoip_client_keyboard_state_callback_register(CsCallback_pcoip_client_keyboard_state callback, IntPtr userArg)
        {
            lock (Sync)
            {
                _keyboardStateCallback = callback;
                _keyboardStateUserArg = userArg;
            }
        }

        public static void pcoip_client_cursor_callback_register(CsCallback_pcoip_client_cursor callback, IntPtr userArg)
        {
            lock (Sync)
            {
                _cursorCallback = callback;
                _cursorUserArg = userArg;
            }
        }

        public static void pcoip_client_usb_device_callback_register(CsCallback_pcoip_client_usb_device callback, IntPtr userArg)
        {
            lock (Sync)
            {
                _usbDeviceCallback = callback;
                _usbDeviceUserArg = userArg;
            }
        }

        public static void pcoip_client_connect(sPCOIP_CLIENT_TARGET target, sPCOIP_CLIENT_ALT_TARGETS altTargets, sPCOIP_CLIENT_GATEWAY_TICKET gatewayTicket, int connectFlags)
        {
            throw new NotImplementedException();
        }

        public static void pcoip_client_disconnect()
        {
            throw new NotImplementedException();
        }

        public static void pcoip_client_exit()
        {
            throw new NotImplementedException();
        }

        public static void pcoip_client_display_topology_request(uint numDisplays, sPCOIP_CLIENT_DISPLAY_TOPOLOGY[] topologies, uint primaryIndex, PCoIPClientDesktopMode mode)
        {
            throw new NotImplementedException();
        }

        public static void pcoip_client_display_buffer_clear(int displayId)
        {
            throw new NotImplementedException();
        }

        public static void pcoip_client_display_buffer_set(int displayId, IntPtr buffer, int width, int height, PCoIPClientDisplayRotation rotation,
            CsCallback_pcoip_client_display_buffer_set bufferCallback, IntPtr userArg)
        {
            throw new NotImplementedException();
        }

        public static void pcoip_client_keyboard_key_send(uint key, PcoipKeyboardEvent keyEvent)
        {
            throw new NotImplementedException();
        }

        public static void pcoip_client_mouse_send_absolute(int x, int y, int wheel, uint buttons)
        {
            throw new NotImplementedException();
        }

        public static int pcoip_client_session_stats_get(PCoIPClientStatU32DataEnum stat, SWIGTYPE_p_unsigned_int value)
        {
            throw new NotImplementedException();
        }

        public static SWIGTYPE_p_unsigned_int new_unsigned_intp()
        {
            var pointer = Marshal.AllocHGlobal(sizeof(uint));
            Marshal.WriteInt32(pointer, 0);
            return new SWIGTYPE_p_unsigned_int(pointer);
        }

        public static void delete_unsigned_intp(SWIGTYPE_p_unsigned_int value)
        {
            var pointer = SWIGTYPE_p_unsigned_int.getCPtr(value).Handle;
            if (pointer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pointer);
            }
        }

        public static int pcoip_client_usb_device_claim(uint handle)
        {
            throw new NotImplementedException();
        }

        public static int pcoip_client_usb_device_release(uint handle)
        {
            throw new NotImplementedException();
        }

        public static int pcoip_client_usb_is_available()
        {
            throw new NotImplementedException();
        }
    }
}
