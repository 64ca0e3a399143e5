// Stand-in for the PCoIP client SDK binding: the host side of the client core (state, event thread, core log).
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace WorkSpacesClient.Binding.Windows.PCoIP
{
    public static partial class PcoipCoreWrapper
    {
        private const int MaxDisplays = 4;
        private const uint ExtendedScanCode = 0x100;
        private const uint CapsLockScanCode = 0x3A;
        private const uint NumLockScanCode = 0x45;
        private const uint ScrollLockScanCode = 0x46;
        private const uint KanaScanCode = 0x70;
        private const byte HidDeviceClass = 0x03;
        private const int DesktopColor = unchecked((int)0xFF3A6EA5);

        // The host's desktop until the client requests its own layout.
        private static readonly sPCOIP_CLIENT_DISPLAY_TOPOLOGY HostDesktop = new sPCOIP_CLIENT_DISPLAY_TOPOLOGY { width = 1920, height = 1080 };

        private static readonly Stopwatch _sinceConnect = new Stopwatch();
        private static readonly Dictionary<int, DisplayBuffer> _buffers = new Dictionary<int, DisplayBuffer>();
        private static readonly HashSet<uint> _claimedUsbDevices = new HashSet<uint>();
        private static Task _events = Task.CompletedTask;
        private static int _coreGeneration;
        private static bool _connected;
        private static bool _topologyRaised;
        private static sPCOIP_CLIENT_DISPLAY_TOPOLOGY[] _topology = { HostDesktop };
        private static sPCOIP_CLIENT_KEYBOARD_STATE _keyboard;
        private static List<sPCOIP_USB_DEVICE> _usbDevices = new List<sPCOIP_USB_DEVICE>();
        private static long? _ssigMs;
        private static long? _streamingMs;
        private static long? _rttMs;

        private sealed record DisplayBuffer(IntPtr Buffer, int Width, int Height, CsCallback_pcoip_client_display_buffer_set Callback, IntPtr UserArg);

        private static void Raise(Action hostEvent)
        {
            lock (Sync)
            {
                var generation = _coreGeneration;
                _events = _events.ContinueWith(_ =>
                {
                    try
                    {
                        if (Volatile.Read(ref _coreGeneration) == generation)
                        {
                            hostEvent();
                        }
                    }
                    catch (Exception e)
                    {
                        Trace(PCoIPEventLevel.PCOIP_EVENT_LEVEL_ERROR, $"client callback failed: {e.Message}");
                    }
                }, TaskScheduler.Default);
            }
        }

        private static void RaiseConnectionState(PCoIPClientConnectState state, ePCOIP_DISCONNECT_CAUSE cause)
        {
            CsCallback_pcoip_client_connection_state callback;
            IntPtr userArg;
            lock (Sync)
            {
                callback = _connectionStateCallback;
                userArg = _connectionStateUserArg;
                if (state == PCoIPClientConnectState.PCOIP_CLIENT_CONNECTED)
                {
                    _ssigMs = _sinceConnect.ElapsedMilliseconds;
                }

                Trace(PCoIPEventLevel.PCOIP_EVENT_LEVEL_INFORMATION, $"connection state {state} ({cause})");
            }

            callback?.Invoke(state, cause, default, userArg);
        }

        private static void RaiseTopology(bool onlyIfNotRaised)
        {
            CsCallback_pcoip_client_display_topology callback;
            IntPtr userArg;
            sPCOIP_CLIENT_DISPLAY_TOPOLOGY[] topology;
            lock (Sync)
            {
                if (!_connected || (onlyIfNotRaised && _topologyRaised))
                {
                    return;
                }

                _topologyRaised = true;
                topology = _topology;
                callback = _topologyCallback;
                userArg = _topologyUserArg;
                Trace(PCoIPEventLevel.PCOIP_EVENT_LEVEL_INFORMATION, $"display topology: {topology.Length} display(s)");
            }

            WithPointer(topology, pointer => callback?.Invoke((uint)topology.Length, pointer, userArg));
        }

        private static void PaintFrame(int displayId, DisplayBuffer display)
        {
            lock (Sync)
            {
                if (!_connected || !_buffers.TryGetValue(displayId, out var current) || current != display)
                {
                    return;
                }

                _streamingMs ??= _sinceConnect.ElapsedMilliseconds;
            }

            // This stub fills every row of the display buffer with one fixed colour and then
            // reports the whole area as updated; the PCoIP client instead writes the remote host's
            // screen image into the buffer.
            if (display.Buffer != IntPtr.Zero)
            {
                var row = new int[display.Width];
                Array.Fill(row, DesktopColor);
                for (var y = 0; y < display.Height; y++)
                {
                    Marshal.Copy(row, 0, display.Buffer + y * display.Width * sizeof(int), row.Length);
                }
            }

            display.Callback(displayId, 0, 0, display.Width, display.Height, display.UserArg);
        }

        private static void RaiseKeyboardState(long? sentTimestamp)
        {
            CsCallback_pcoip_client_keyboard_state callback;
            IntPtr userArg;
            sPCOIP_CLIENT_KEYBOARD_STATE state;
            lock (Sync)
            {
                if (!_connected)
                {
                    return;
                }

                state = _keyboard;
                state.locks_is_valid = 1;
                callback = _keyboardStateCallback;
                userArg = _keyboardStateUserArg;
            }

            WithPointer(new[] { state }, pointer => callback?.Invoke(pointer, userArg));
            MeasureRoundTrip(sentTimestamp);
        }

        private static void RaiseCursorPosition(sPCOIP_CLIENT_CURSOR_POSITION position, long sentTimestamp)
        {
            if (RaiseCursorUpdate(PCoIPClientCursorUpdate.PCOIP_CLIENT_CURSOR_POS_UPDATE, position))
            {
                MeasureRoundTrip(sentTimestamp);
            }
        }

        /// <summary>The host's pointer, shown, then its shape.</summary>
        private static void RaiseCursorShape()
        {
            if (!RaiseCursorUpdate(PCoIPClientCursorUpdate.PCOIP_CLIENT_CURSOR_VISIBILITY_UPDATE, new sPCOIP_CLIENT_CURSOR_VISIBILITY { visible = 1 }))
            {
                return;
            }

            // This stub always sends the same arrow image from HostPointer, whereas the PCoIP
            // client passes on whatever shape the remote host's pointer currently has.
            HostPointer.WithArrow((pixels, length) => RaiseCursorUpdate(PCoIPClientCursorUpdate.PCOIP_CLIENT_CURSOR_SHAPE_UPDATE, new sPCOIP_CLIENT_CURSOR_SHAPE
            {
                type = PCoIPClientCursorShapeType.PCOIP_CLIENT_CURSOR_SHAPE_COLOR,
                width = HostPointer.Size,
                height = HostPointer.Size,
                data_size = (uint)length,
                data = pixels
            }));
        }

        /// <summary>Raises one cursor update to the registered callback while connected; false when not connected.</summary>
        private static bool RaiseCursorUpdate<T>(PCoIPClientCursorUpdate update, T value) where T : struct
        {
            CsCallback_pcoip_client_cursor callback;
            IntPtr userArg;
            lock (Sync)
            {
                if (!_connected)
                {
                    return false;
                }

                callback = _cursorCallback;
                userArg = _cursorUserArg;
            }

            WithPointer(new[] { value }, pointer => callback?.Invoke(update, pointer, userArg));
            return true;
        }

        private static void MeasureRoundTrip(long? sentTimestamp)
        {
            if (sentTimestamp.HasValue)
            {
                lock (Sync)
                {
                    _rttMs = (long)Stopwatch.GetElapsedTime(sentTimestamp.Value).TotalMilliseconds;
                }
            }
        }

        private static void RaiseUsbDevices()
        {
            var devices = EnumerateUsbDevices();
            CsCallback_pcoip_client_usb_device callback;
            IntPtr userArg;
            lock (Sync)
            {
                if (!_connected)
                {
                    return;
                }

                _usbDevices = devices;
                callback = _usbDeviceCallback;
                userArg = _usbDeviceUserArg;
                Trace(PCoIPEventLevel.PCOIP_EVENT_LEVEL_INFORMATION, $"usb: {devices.Count} local device(s)");
            }

            foreach (var device in devices)
            {
                WithPointer(new[] { device }, pointer => callback?.Invoke(pointer, userArg));
            }
        }

        // The local machine's USB devices (composite-device interfaces, "&MI_xx", are part of their device).
        private static List<sPCOIP_USB_DEVICE> EnumerateUsbDevices()
        {
            var devices = new List<sPCOIP_USB_DEVICE>();
            if (!OperatingSystem.IsWindows())
            {
                return devices;
            }

            try
            {
                using var searcher = new ManagementObjectSearcher(@"SELECT DeviceID, Name, PNPClass FROM Win32_PnPEntity WHERE DeviceID LIKE 'USB\\VID_%'");
                foreach (var entity in searcher.Get())
                {
                    var match = Regex.Match(entity["DeviceID"] as string ?? "", @"^USB\\VID_([0-9A-F]{4})&PID_([0-9A-F]{4})\\", RegexOptions.IgnoreCase);
                    if (!match.Success)
                    {
                        continue;
                    }

                    devices.Add(new sPCOIP_USB_DEVICE
                    {
                        handle = (uint)devices.Count + 1,
                        vid = Convert.ToUInt16(match.Groups[1].Value, 16),
                        pid = Convert.ToUInt16(match.Groups[2].Value, 16),
                        device_class = entity["PNPClass"] as string == "HIDClass" ? HidDeviceClass : (byte)0,
                        state = PcoipUsbDeviceState.PCOIP_USB_STATE_PRESENT,
                        name = entity["Name"] as string
                    });
                }
            }
            catch (Exception e)
            {
                Trace(PCoIPEventLevel.PCOIP_EVENT_LEVEL_ERROR, $"usb: enumeration failed: {e.Message}");
            }

            return devices;
        }

        private static void WithPointer<T>(T[] values, Action<IntPtr> use) where T : struct
        {
            var size = Marshal.SizeOf<T>();
            var pointer = Marshal.AllocHGlobal(Math.Max(1, size * values.Length));
            try
            {
                for (var i = 0; i < values.Length; i++)
                {
                    Marshal.StructureToPtr(values[i], pointer + i * size, false);
                }

                use(pointer);
            }
            finally
            {
                for (var i = 0; i < values.Length; i++)
                {
                    Marshal.DestroyStructure<T>(pointer + i * size);
                }

                Marshal.FreeHGlobal(pointer);
            }
        }

        private static void Trace(PCoIPEventLevel level, string message)
        {
            lock (Sync)
            {
                if (_logFilePath == null || level > _logLevel)
                {
                    return;
                }

                try
                {
                    File.AppendAllText(_logFilePath, $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff} {level} {message}{Environment.NewLine}");
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
