// Stands in for the SWIG module class of the WSP (Highlander) client SDK: an in-process host that keeps the
// session state it is told and raises the registered callbacks as the SDK would (connected, host ready,
// network connected, screen layout, its first frame into the client's buffers, the option channel's policies,
// disconnected), on its own thread and in order. Its policies are the `name=value` lines of the connection's
// configuration file, else the plain host's own set.
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.Json;
using WorkSpacesClient.Common.InSession.Highlander.Message;

namespace WorkSpacesClient.Binding.Windows.Highlander
{
    public static class HighlanderWrapper
    {
        public const int CONNECTED = 1;
        public const int HOST_STATE_CODE_READY = 1;
        public const int CONTENT_LOST = 2;
        public const int CONTENT_DISCONNECTED_ERROR = 3;
        public const int NOTIFICATION_OPTION_CHANNEL = 1;

        private const int DisconnectedByClient = 0;
        private const int NotConnected = -1;
        private const string ControlSchemeChannelOption = "control_scheme_channel";
        private const uint DesktopColor = 0xFF3A6EA5;
        private static readonly Dictionary<string, int> DefaultPolicies = new Dictionary<string, int>
        {
            { "plugin_clipboard", 1 }, { "plugin_printer", 1 }, { "plugin_timezone", 1 }, { "plugin_usb", 1 },
            { "plugin_audio_in", 1 }, { "c_audio_in_protocol", 1 }, { "plugin_video_in", 1 }, { "c_video_in_protocol", 1 }
        };

        private static readonly object Sync = new object();
        private static readonly Dictionary<string, string> Options = new Dictionary<string, string>();
        private static readonly Dictionary<int, Plugin> Plugins = new Dictionary<int, Plugin>();
        private static readonly Dictionary<int, Plugin> ControlPlugins = new Dictionary<int, Plugin>();
        private static readonly List<IntPtr> LayoutAllocations = new List<IntPtr>();

        private static Task _hostThread = Task.CompletedTask;
        private static double _meanDispatchMilliseconds;
        private static long _dispatchCount;
        private static bool _connected;
        private static CGCLScreenLayout _screenLayout;
        private static IntPtr _frameBuffers;
        private static int _frameBufferCount;
        private static CGCLVideoProperties _videoInProperties;
        private static long _audioInBytes;
        private static long _videoInBytes;

        private static CsCallback_AudioDataCallback _audioDataCallback;
        private static CsCallback_ConnectionCallback _connectionCallback;
        private static CsCallback_DisconnectionCallback _disconnectionCallback;
        private static CsCallback_HostStateCallback _hostStateCallback;
        private static CsCallback_ImageDeltaCallback _imageDeltaCallback;
        private static CsCallback_MouseIconChangedCallback _mouseCursorCallback;
        private static CsCallback_NetworkStateCallback _networkStateCallback;
        private static CsCallback_ScreenLayoutChangedCallback _screenLayoutChangedCallback;
        private static CsCallback_ScreenDeltaCallback _screenDeltaCallback;
        private static CsCallback_NotificationCallback _notificationCallback;
        private static CsCallback_CGCLProposeAudioPropertiesCallback _proposeAudioInCallback;
        private static CsCallback_CGCLConfirmAudioPropertiesCallback _confirmAudioInCallback;
        private static CsCallback_CGCLAcquireActuatedAudioInCallback _acquireAudioInCallback;
        private static CsCallback_CGCLReleaseActuatedAudioInCallback _releaseAudioInCallback;
        private static CsCallback_CGCLRescindActuatedAudioInCallback _rescindAudioInCallback;
        private static CsCallback_CGCLProposeVideoPropertiesCallback _proposeVideoInCallback;
        private static CsCallback_CGCLConfirmVideoPropertiesCallback _confirmVideoInCallback;
        private static CsCallback_CGCLAcquireActuatedVideoInCallback _acquireVideoInCallback;
        private static CsCallback_CGCLReleaseActuatedVideoInCallback _releaseVideoInCallback;
        private static CsCallback_CGCLRescindActuatedVideoInCallback _rescindVideoInCallback;

        public static int vk_type { get; set; }

        public static int log_level { get; set; }

        public static string keyboard_language { get; set; }

        public static void register_audio_data_callback(CsCallback_AudioDataCallback callback) => _audioDataCallback = callback;

        public static void register_connection_callback(CsCallback_ConnectionCallback callback) => _connectionCallback = callback;

        public static void register_disconnection_callback(CsCallback_DisconnectionCallback callback) => _disconnectionCallback = callback;

        public static void register_hoststate_callback(CsCallback_HostStateCallback callback) => _hostStateCallback = callback;

        public static void register_image_delta_callback(CsCallback_ImageDeltaCallback callback) => _imageDeltaCallback = callback;

        public static void register_mouse_cursor_callback(CsCallback_MouseIconChangedCallback callback) => _mouseCursorCallback = callback;

        public static void register_network_state_callback(CsCallback_NetworkStateCallback callback) => _networkStateCallback = callback;

        public static void register_screen_layout_changed_callback(CsCallback_ScreenLayoutChangedCallback callback) => _screenLayoutChangedCallback = callback;

        public static void register_screen_delta_callback(CsCallback_ScreenDeltaCallback callback) => _screenDeltaCallback = callback;

        public static void register_notification_callback(CsCallback_NotificationCallback callback) => _notificationCallback = callback;

        public static void cgcl_register_propose_audio_in_properties_callback(CsCallback_CGCLProposeAudioPropertiesCallback callback) => _proposeAudioInCallback = callback;

        public static void cgcl_register_confirm_audio_in_properties_callback(CsCallback_CGCLConfirmAudioPropertiesCallback callback) => _confirmAudioInCallback = callback;

        public static void cgcl_register_acquire_actuated_audio_in_callback(CsCallback_CGCLAcquireActuatedAudioInCallback callback) => _acquireAudioInCallback = callback;

        public static void cgcl_register_release_actuated_audio_in_callback(CsCallback_CGCLReleaseActuatedAudioInCallback callback) => _releaseAudioInCallback = callback;

        public static void cgcl_register_rescind_actuated_audio_in_callback(CsCallback_CGCLRescindActuatedAudioInCallback callback) => _rescindAudioInCallback = callback;

        public static void cgcl_register_propose_video_in_properties_callback(CsCallback_CGCLProposeVideoPropertiesCallback callback) => _proposeVideoInCallback = callback;

        public static void cgcl_register_confirm_video_in_properties_callback(CsCallback_CGCLConfirmVideoPropertiesCallback callback) => _confirmVideoInCallback = callback;

        public static void cgcl_register_acquire_actuated_video_in_callback(CsCallback_CGCLAcquireActuatedVideoInCallback callback) => _acquireVideoInCallback = callback;

        public static void cgcl_register_release_actuated_video_in_callback(CsCallback_CGCLReleaseActuatedVideoInCallback callback) => _releaseVideoInCallback = callback;

        public static void cgcl_register_rescind_actuated_video_in_callback(CsCallback_CGCLRescindActuatedVideoInCallback callback) => _rescindVideoInCallback = callback;

        /// <summary>
        /// Starts a session: 0 when the host accepted the parameters, -1 when a session is already open or
        /// neither a host address nor a configuration file names where to connect.
        /// </summary>
        public static int cgcl_connect(CGCLConnectionParams connectionParams)
        {
            lock (Sync)
            {
                if (_connected || connectionParams == null
                    || (string.IsNullOrEmpty(connectionParams.host_addr) && string.IsNullOrEmpty(connectionParams.config_file)))
                {
                    return NotConnected;
                }

                _connected = true;
                _screenLayout = connectionParams.screen_layout;
            }

            var layout = _screenLayout;
            var configFile = connectionParams.config_file;
            RunOnHostThread(() =>
            {
                _connectionCallback?.Invoke();
                _hostStateCallback?.Invoke(HOST_STATE_CODE_READY);
                _networkStateCallback?.Invoke(CONNECTED);
                RaiseScreenLayoutChanged(layout);
                DrawFrames(layout);
                SendPolicies(configFile);
            });
            return 0;
        }

        public static void cgcl_disconnect()
        {
            lock (Sync)
            {
                if (!_connected)
                {
                    return;
                }

                _connected = false;
            }

            RunOnHostThread(() =>
            {
                _disconnectionCallback?.Invoke(DisconnectedByClient);
                FreeLayoutAllocations();
            });
        }

        public static void request_size(int width, int height)
        {
            request_screen_layout(new CGCLScreenLayout
            {
                number_of_screens = 1,
                screens = new[] { new CGCLScreen { width = width, height = height } }
            });
        }

        public static void request_screen_layout(CGCLScreenLayout screenLayout)
        {
            if (!IsConnected() || screenLayout == null)
            {
                return;
            }

            _screenLayout = screenLayout;
            RunOnHostThread(() =>
            {
                RaiseScreenLayoutChanged(screenLayout);
                DrawFrames(screenLayout);
            });
        }

        public static void send_key(int key, int isKeyPressed)
        {
        }

        public static void send_mouse_button(int x, int y, int index, int isPress)
        {
        }

        public static void send_mouse_position(int x, int y)
        {
        }

        public static void send_mouse_scroll(int x, int y)
        {
        }

        public static bool set_option(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            lock (Sync)
            {
                Options[name] = value;
            }

            return true;
        }

        public static void release_frame_buffer(int index)
        {
            lock (Sync)
            {
                if (_frameBuffers == IntPtr.Zero || index < 0 || index >= _frameBufferCount)
                {
                    return;
                }

                new CGCLFrameBuffer(_frameBuffers + index * Marshal.SizeOf<NativeFrameBuffer>(), false).buffer = IntPtr.Zero;
            }
        }

        /// <summary>The in-process host has no network: the round trip it reports is the mean time its own thread took to take a request.</summary>
        public static void get_metrics(CGCLMetrics metrics)
        {
            if (metrics == null)
            {
                return;
            }

            lock (Sync)
            {
                metrics.mean_rtt = _meanDispatchMilliseconds;
            }
        }

        public static int send_reconnect_acknowledgement()
        {
            return IsConnected() ? 0 : NotConnected;
        }

        public static void cgcl_send_audio(IntPtr data, uint size)
        {
            if (data == IntPtr.Zero || !IsConnected())
            {
                return;
            }

            Interlocked.Add(ref _audioInBytes, size);
        }

        public static void cgcl_send_video(IntPtr data, uint size)
        {
            if (data == IntPtr.Zero || !IsConnected())
            {
                return;
            }

            Interlocked.Add(ref _videoInBytes, size);
        }

        public static void cgcl_propose_video_in_properties(CGCLVideoProperties properties)
        {
            _videoInProperties = properties;
        }

        public static void plugin_register(Plugin plugin, SWIGTYPE_p_f_p_q_const__PluginClientCallbacks_unsigned_char__p_void init, SWIGTYPE_p_f_p_void_p_q_const__unsigned_char_unsigned_int__void inbound)
        {
            lock (Sync)
            {
                Plugins[plugin.channel_id] = plugin;
            }
        }

        public static void control_plugin_register(Plugin plugin, SWIGTYPE_p_f_p_q_const__PluginClientCallbacks_unsigned_char__p_void init, SWIGTYPE_p_f_p_void_p_q_const__unsigned_char_unsigned_int__void inbound)
        {
            lock (Sync)
            {
                ControlPlugins[plugin.channel_id] = plugin;
            }
        }

        public static void plugin_deregister(int channelId)
        {
            lock (Sync)
            {
                Plugins.Remove(channelId);
            }
        }

        public static void control_plugin_deregister(Plugin plugin)
        {
            lock (Sync)
            {
                ControlPlugins.Remove(plugin.channel_id);
            }
        }

        private static bool IsConnected()
        {
            lock (Sync)
            {
                return _connected;
            }
        }

        private static void RunOnHostThread(Action action)
        {
            var queued = Stopwatch.StartNew();
            lock (Sync)
            {
                _hostThread = _hostThread.ContinueWith(_ =>
                {
                    RecordDispatch(queued.Elapsed.TotalMilliseconds);
                    action();
                }, TaskScheduler.Default);
            }
        }

        private static void RecordDispatch(double milliseconds)
        {
            lock (Sync)
            {
                _dispatchCount++;
                _meanDispatchMilliseconds += (milliseconds - _meanDispatchMilliseconds) / _dispatchCount;
            }
        }

        private static void RaiseScreenLayoutChanged(CGCLScreenLayout layout)
        {
            var callback = _screenLayoutChangedCallback;
            if (callback == null || layout?.screens == null)
            {
                return;
            }

            FreeLayoutAllocations();
            var screens = layout.screens.Take((int)Math.Min(layout.number_of_screens, (uint)layout.screens.Length)).ToArray();
            var screenSize = Marshal.SizeOf<NativeScreen>();
            var bufferSize = Marshal.SizeOf<NativeFrameBuffer>();
            var screensPtr = Allocate(screenSize * Math.Max(screens.Length, 1));
            var buffersPtr = Allocate(bufferSize * Math.Max(screens.Length, 1));
            for (var i = 0; i < screens.Length; i++)
            {
                Marshal.StructureToPtr(new NativeScreen
                {
                    x = screens[i].x,
                    y = screens[i].y,
                    width = screens[i].width,
                    height = screens[i].height,
                    rotation = screens[i].rotation
                }, screensPtr + i * screenSize, false);
                Marshal.StructureToPtr(new NativeFrameBuffer(), buffersPtr + i * bufferSize, false);
            }

            var layoutPtr = Allocate(Marshal.SizeOf<NativeScreenLayout>());
            Marshal.StructureToPtr(new NativeScreenLayout
            {
                number_of_screens = (uint)screens.Length,
                flags = layout.flags,
                screens = screensPtr
            }, layoutPtr, false);

            lock (Sync)
            {
                _frameBuffers = buffersPtr;
                _frameBufferCount = screens.Length;
            }

            callback(layoutPtr, buffersPtr);
        }

        /// <summary>Waits up to a second for the client to hand over each screen's frame buffer, then draws the desktop into it and reports the whole screen dirty.</summary>
        private static void DrawFrames(CGCLScreenLayout layout)
        {
            var callback = _screenDeltaCallback;
            var screens = layout?.screens;
            if (callback == null || screens == null)
            {
                return;
            }

            var rectPtr = Marshal.AllocHGlobal(Marshal.SizeOf<NativeRect>());
            try
            {
                var drawn = new bool[screens.Length];
                for (var attempt = 0; attempt < 50 && drawn.Any(d => !d); attempt++)
                {
                    for (var i = 0; i < screens.Length; i++)
                    {
                        if (!drawn[i] && TryDraw(i, screens[i], out var buffer))
                        {
                            drawn[i] = true;
                            Marshal.StructureToPtr(new NativeRect { width = screens[i].width, height = screens[i].height }, rectPtr, false);
                            callback(i, buffer, rectPtr, 1);
                        }
                    }

                    if (drawn.Any(d => !d))
                    {
                        Thread.Sleep(20);
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(rectPtr);
            }
        }

        private static bool TryDraw(int index, CGCLScreen screen, out IntPtr buffer)
        {
            lock (Sync)
            {
                buffer = IntPtr.Zero;
                if (!_connected || _frameBuffers == IntPtr.Zero || index >= _frameBufferCount)
                {
                    return false;
                }

                var frameBuffer = new CGCLFrameBuffer(_frameBuffers + index * Marshal.SizeOf<NativeFrameBuffer>(), false);
                buffer = frameBuffer.buffer;
                if (buffer == IntPtr.Zero || frameBuffer.stride < screen.width * 4)
                {
                    return false;
                }

                var row = Enumerable.Repeat(unchecked((int)DesktopColor), screen.width).ToArray();
                for (var y = 0; y < screen.height; y++)
                {
                    Marshal.Copy(row, 0, buffer + y * frameBuffer.stride, row.Length);
                }

                return true;
            }
        }

        private static void SendPolicies(string configFile)
        {
            var callback = _notificationCallback;
            lock (Sync)
            {
                if (callback == null || !_connected
                    || (Options.TryGetValue(ControlSchemeChannelOption, out var channel) && string.IsNullOrEmpty(channel)))
                {
                    return;
                }
            }

            var message = JsonSerializer.Serialize(new { MessageType = MessageConstant.POLICY_MESSAGE_TYPE, Policies = ReadPolicies(configFile) });
            callback(NOTIFICATION_OPTION_CHANNEL, message);
        }

        private static Dictionary<string, int> ReadPolicies(string configFile)
        {
            var policies = new Dictionary<string, int>();
            if (!string.IsNullOrEmpty(configFile) && File.Exists(configFile))
            {
                foreach (var parts in File.ReadAllLines(configFile).Select(line => line.Split('=', 2)))
                {
                    if (parts.Length == 2 && int.TryParse(parts[1].Trim(), out var value))
                    {
                        policies[parts[0].Trim()] = value;
                    }
                }
            }

            return policies.Count > 0 ? policies : new Dictionary<string, int>(DefaultPolicies);
        }

        private static IntPtr Allocate(int size)
        {
            var pointer = Marshal.AllocHGlobal(size);
            lock (Sync)
            {
                LayoutAllocations.Add(pointer);
            }

            return pointer;
        }

        private static void FreeLayoutAllocations()
        {
            lock (Sync)
            {
                foreach (var pointer in LayoutAllocations)
                {
                    Marshal.FreeHGlobal(pointer);
                }

                LayoutAllocations.Clear();
                _frameBuffers = IntPtr.Zero;
                _frameBufferCount = 0;
            }
        }
    }
}
