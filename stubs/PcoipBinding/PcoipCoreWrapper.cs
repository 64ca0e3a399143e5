// Stand-in for the PCoIP client SDK binding (SWIG-generated C# wrapper of the native PCoIP client core).
// It plays the client core connected to a plain host: it keeps what it is told and raises the registered
// callbacks in order on one event thread, as the native core does (see PcoipCoreWrapper.Host.cs).
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace WorkSpacesClient.Binding.Windows.PCoIP
{
    public static partial class PcoipCoreWrapper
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
            var reachable = !string.IsNullOrWhiteSpace(target.ip_addr) && ushort.TryParse(target.port, out var port) && port > 0;
            lock (Sync)
            {
                if (_initData == null || _connected)
                {
                    Trace(PCoIPEventLevel.PCOIP_EVENT_LEVEL_ERROR, _connected ? "connect: a session is already connected" : "connect: client core not initialised");
                    return;
                }

                Trace(PCoIPEventLevel.PCOIP_EVENT_LEVEL_INFORMATION, $"connect: {target.ip_addr}:{target.port} session {target.session_id}");
                _sinceConnect.Restart();
                _ssigMs = _streamingMs = _rttMs = null;
                _connected = reachable;
                _topologyRaised = false;
            }

            if (!reachable)
            {
                Raise(() => RaiseConnectionState(PCoIPClientConnectState.PCOIP_CLIENT_FAILED, ePCOIP_DISCONNECT_CAUSE.PCOIP_DISCONNECT_CAUSE_NETWORK_LOST));
                Raise(() => RaiseConnectionState(PCoIPClientConnectState.PCOIP_CLIENT_DISCONNECTED, ePCOIP_DISCONNECT_CAUSE.PCOIP_DISCONNECT_CAUSE_NETWORK_LOST));
                return;
            }

            Raise(() => RaiseConnectionState(PCoIPClientConnectState.PCOIP_CLIENT_CONNECTED, ePCOIP_DISCONNECT_CAUSE.PCOIP_DISCONNECT_CAUSE_UNKNOWN));
            Raise(RaiseCursorShape);
            Raise(() => RaiseKeyboardState(null));
            Raise(() => RaiseTopology(onlyIfNotRaised: true));
            Raise(RaiseUsbDevices);
        }

        public static void pcoip_client_disconnect()
        {
            lock (Sync)
            {
                if (!_connected)
                {
                    return;
                }

                _connected = false;
                _buffers.Clear();
                _claimedUsbDevices.Clear();
            }

            Raise(() => RaiseConnectionState(PCoIPClientConnectState.PCOIP_CLIENT_DISCONNECTED, ePCOIP_DISCONNECT_CAUSE.PCOIP_DISCONNECT_CAUSE_USER_REQUESTED));
        }

        public static void pcoip_client_exit()
        {
            pcoip_client_disconnect();
            lock (Sync)
            {
                Trace(PCoIPEventLevel.PCOIP_EVENT_LEVEL_INFORMATION, "exit");
                _initData = null;
                _coreGeneration++;
                _ssigMs = _streamingMs = _rttMs = null;
                _topology = new[] { HostDesktop };
                _usbDevices = new List<sPCOIP_USB_DEVICE>();
                _connectionStateCallback = null;
                _topologyCallback = null;
                _keyboardStateCallback = null;
                _cursorCallback = null;
                _usbDeviceCallback = null;
            }
        }

        public static void pcoip_client_display_topology_request(uint numDisplays, sPCOIP_CLIENT_DISPLAY_TOPOLOGY[] topologies, uint primaryIndex, PCoIPClientDesktopMode mode)
        {
            if (topologies == null || numDisplays == 0 || numDisplays > topologies.Length || primaryIndex >= numDisplays)
            {
                Trace(PCoIPEventLevel.PCOIP_EVENT_LEVEL_ERROR, $"topology request rejected: {numDisplays} display(s), primary {primaryIndex}");
                return;
            }

            var requested = mode == PCoIPClientDesktopMode.PCOIP_CLIENT_DESKTOP_MODE_SINGLE_MONITOR
                ? new[] { topologies[primaryIndex] }
                : topologies.Take((int)Math.Min(numDisplays, MaxDisplays)).ToArray();
            bool connected;
            lock (Sync)
            {
                _topology = requested;
                connected = _connected;
            }

            if (connected)
            {
                Raise(() => RaiseTopology(onlyIfNotRaised: false));
            }
        }

        public static void pcoip_client_display_buffer_clear(int displayId)
        {
            lock (Sync)
            {
                _buffers.Remove(displayId);
            }
        }

        public static void pcoip_client_display_buffer_set(int displayId, IntPtr buffer, int width, int height, PCoIPClientDisplayRotation rotation,
            CsCallback_pcoip_client_display_buffer_set bufferCallback, IntPtr userArg)
        {
            var display = new DisplayBuffer(buffer, width, height, bufferCallback, userArg);
            lock (Sync)
            {
                if (bufferCallback == null || width <= 0 || height <= 0 || displayId < 0 || displayId >= _topology.Length)
                {
                    Trace(PCoIPEventLevel.PCOIP_EVENT_LEVEL_ERROR, $"display buffer {displayId} ({width}x{height}) rejected");
                    return;
                }

                _buffers[displayId] = display;
            }

            Raise(() => PaintFrame(displayId, display));
        }

        public static void pcoip_client_keyboard_key_send(uint key, PcoipKeyboardEvent keyEvent)
        {
            var sent = Stopwatch.GetTimestamp();
            lock (Sync)
            {
                Trace(PCoIPEventLevel.PCOIP_EVENT_LEVEL_DEBUG, $"key 0x{key:X} {keyEvent}");
                if (!_connected || keyEvent != PcoipKeyboardEvent.PCOIP_KB_MAKE_EVENT)
                {
                    return;
                }

                switch (key)
                {
                    case CapsLockScanCode:
                        _keyboard.caps_lock ^= 1;
                        break;
                    case NumLockScanCode:
                    case NumLockScanCode + ExtendedScanCode:
                        _keyboard.num_lock ^= 1;
                        break;
                    case ScrollLockScanCode:
                        _keyboard.scroll_lock ^= 1;
                        break;
                    case KanaScanCode:
                        _keyboard.kana_lock ^= 1;
                        break;
                    default:
                        return;
                }
            }

            Raise(() => RaiseKeyboardState(sent));
        }

        public static void pcoip_client_mouse_send_absolute(int x, int y, int wheel, uint buttons)
        {
            var sent = Stopwatch.GetTimestamp();
            sPCOIP_CLIENT_CURSOR_POSITION position;
            lock (Sync)
            {
                if (!_connected)
                {
                    return;
                }

                var left = _topology.Min(t => t.x);
                var top = _topology.Min(t => t.y);
                var width = _topology.Max(t => t.x + t.width) - left;
                var height = _topology.Max(t => t.y + t.height) - top;
                position = new sPCOIP_CLIENT_CURSOR_POSITION
                {
                    x = left + (int)((long)Math.Clamp(x, 0, 0xFFFF) * (width - 1) / 0xFFFF),
                    y = top + (int)((long)Math.Clamp(y, 0, 0xFFFF) * (height - 1) / 0xFFFF)
                };
                Trace(PCoIPEventLevel.PCOIP_EVENT_LEVEL_DEBUG, $"mouse {position.x},{position.y} wheel {wheel} buttons {(PcoipMouseButton)buttons}");
            }

            Raise(() => RaiseCursorPosition(position, sent));
        }

        public static int pcoip_client_session_stats_get(PCoIPClientStatU32DataEnum stat, SWIGTYPE_p_unsigned_int value)
        {
            long? result;
            lock (Sync)
            {
                result = stat switch
                {
                    PCoIPClientStatU32DataEnum.PCOIP_ClientStatU32_SSIG_Completed => _ssigMs,
                    PCoIPClientStatU32DataEnum.PCOIP_ClientStatU32_Streaming_Successful => _streamingMs,
                    PCoIPClientStatU32DataEnum.PCOIP_ClientStatU32_RTT_Ms => _connected ? _rttMs : null,
                    _ => null
                };
            }

            if (result == null)
            {
                return 0;
            }

            Marshal.WriteInt32(SWIGTYPE_p_unsigned_int.getCPtr(value).Handle, unchecked((int)(uint)result.Value));
            return 1;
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
            lock (Sync)
            {
                var present = _connected && _usbDevices.Any(d => d.handle == handle && d.state == PcoipUsbDeviceState.PCOIP_USB_STATE_PRESENT);
                if (!present || !_claimedUsbDevices.Add(handle))
                {
                    Trace(PCoIPEventLevel.PCOIP_EVENT_LEVEL_ERROR, $"usb claim {handle} refused");
                    return -1;
                }

                Trace(PCoIPEventLevel.PCOIP_EVENT_LEVEL_INFORMATION, $"usb device {handle} redirected");
                return 0;
            }
        }

        public static int pcoip_client_usb_device_release(uint handle)
        {
            lock (Sync)
            {
                if (!_claimedUsbDevices.Remove(handle))
                {
                    Trace(PCoIPEventLevel.PCOIP_EVENT_LEVEL_ERROR, $"usb release {handle} refused: not redirected");
                    return -1;
                }

                Trace(PCoIPEventLevel.PCOIP_EVENT_LEVEL_INFORMATION, $"usb device {handle} released");
                return 0;
            }
        }

        // The stand-in redirects USB devices itself, so no driver is needed.
        public static int pcoip_client_usb_is_available()
        {
            return 1;
        }
    }
}
