// Stands in for the SWIG module class of the WSP (Highlander) client SDK: an in-process host that keeps the
// session state and input it is told and raises the registered callbacks as the SDK would (connected, host ready,
// network connected, its pointer shape, screen layout, its first frame into the client's buffers, the option
// channel's policies, the webcam negotiation when they allow video-in, a tone as session audio while connected,
// each registered plugin's init, disconnected), on its own thread and in order. Its policies are the
// `name=value` lines of the connection's configuration file, else the plain host's own set.
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.Json;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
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
        private const string VideoInProtocolPolicy = "c_video_in_protocol";
        private const uint DesktopColor = 0xFF3A6EA5;
        private const byte ColorCursorFormat = 0;
        private const int AudioSampleRate = 44100;
        private const int AudioChannels = 2;
        private const int AudioBlockFrames = AudioSampleRate / 50;
        private const double ToneFrequency = 440;
        private const int ProposedVideoWidth = 640;
        private const int ProposedVideoHeight = 480;
        private static readonly TimeSpan AudioBlockPeriod = TimeSpan.FromMilliseconds(1000.0 * AudioBlockFrames / AudioSampleRate);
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
        private static readonly HashSet<int> HeldKeys = new HashSet<int>();

        private static Task _hostThread = Task.CompletedTask;
        private static double _meanDispatchMilliseconds;
        private static long _dispatchCount;
        private static bool _connected;
        private static CGCLScreenLayout _screenLayout;
        private static IntPtr _frameBuffers;
        private static int _frameBufferCount;
        private static CGCLVideoProperties _videoInProperties;
        private static bool _videoInAcquired;
        private static long _audioInBytes;
        private static long _videoInBytes;
        private static Timer _audioTimer;
        private static long _audioFramesSent;
        private static int _pointerX;
        private static int _pointerY;
        private static int _heldButtons;
        private static int _scrolled;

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
                _videoInProperties = null;
                _videoInAcquired = false;
                _audioInBytes = _videoInBytes = _audioFramesSent = 0;
                HeldKeys.Clear();
                _heldButtons = _scrolled = 0;
                _audioTimer = new Timer(_ => RunOnHostThread(SendAudioBlock), null, AudioBlockPeriod, AudioBlockPeriod);
            }

            var layout = _screenLayout;
            var configFile = connectionParams.config_file;
            RunOnHostThread(() =>
            {
                _connectionCallback?.Invoke();
                _hostStateCallback?.Invoke(HOST_STATE_CODE_READY);
                _networkStateCallback?.Invoke(CONNECTED);
                RaiseCursorShape();
                RaiseScreenLayoutChanged(layout);
                DrawFrames(layout);
                var policies = ReadPolicies(configFile);
                SendPolicies(policies);
                if (policies.GetValueOrDefault(VideoInProtocolPolicy) == 1 && policies.GetValueOrDefault(MessageConstant.POLICY_PREFIX + "video_in") > 0)
                {
                    NegotiateVideoIn();
                }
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
                _audioTimer?.Dispose();
                _audioTimer = null;
                Log.Info($"WSP host: session ended after {_audioFramesSent} audio frames sent, {_audioInBytes} audio-in and {_videoInBytes} video-in bytes received"
                    + $" (webcam {_videoInProperties?.width}x{_videoInProperties?.height}), pointer at {_pointerX},{_pointerY}, buttons {_heldButtons},"
                    + $" scrolled {_scrolled}, {HeldKeys.Count} key(s) held");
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
            TakeInput(() =>
            {
                if (isKeyPressed != 0)
                {
                    HeldKeys.Add(key);
                }
                else
                {
                    HeldKeys.Remove(key);
                }
            });
        }

        public static void send_mouse_button(int x, int y, int index, int isPress)
        {
            TakeInput(() =>
            {
                (_pointerX, _pointerY) = (x, y);
                _heldButtons = isPress != 0 ? _heldButtons | (1 << index) : _heldButtons & ~(1 << index);
            });
        }

        public static void send_mouse_position(int x, int y)
        {
            TakeInput(() => (_pointerX, _pointerY) = (x, y));
        }

        public static void send_mouse_scroll(int x, int y)
        {
            TakeInput(() => _scrolled += y);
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

        /// <summary>Takes webcam frames only once it has acquired the webcam.</summary>
        public static void cgcl_send_video(IntPtr data, uint size)
        {
            lock (Sync)
            {
                if (data == IntPtr.Zero || !_connected || !_videoInAcquired)
                {
                    return;
                }

                _videoInBytes += size;
            }
        }

        /// <summary>The client's answer to the host's proposal: the webcam resolution it will send.</summary>
        public static void cgcl_propose_video_in_properties(CGCLVideoProperties properties)
        {
            lock (Sync)
            {
                _videoInProperties = properties;
            }
        }

        public static void plugin_register(Plugin plugin, SWIGTYPE_p_f_p_q_const__PluginClientCallbacks_unsigned_char__p_void init, SWIGTYPE_p_f_p_void_p_q_const__unsigned_char_unsigned_int__void inbound)
        {
            Register(Plugins, plugin, init);
        }

        public static void control_plugin_register(Plugin plugin, SWIGTYPE_p_f_p_q_const__PluginClientCallbacks_unsigned_char__p_void init, SWIGTYPE_p_f_p_void_p_q_const__unsigned_char_unsigned_int__void inbound)
        {
            Register(ControlPlugins, plugin, init);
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

        /// <summary>Records the plugin and, on the host's thread, calls its init with the channel so the plugin gets its handle (this host offers it no channel callbacks).</summary>
        private static void Register(Dictionary<int, Plugin> registry, Plugin plugin, SWIGTYPE_p_f_p_q_const__PluginClientCallbacks_unsigned_char__p_void init)
        {
            lock (Sync)
            {
                registry[plugin.channel_id] = plugin;
            }

            var initPointer = SWIGTYPE_p_f_p_q_const__PluginClientCallbacks_unsigned_char__p_void.getCPtr(init);
            if (initPointer != IntPtr.Zero)
            {
                var initialize = Marshal.GetDelegateForFunctionPointer<CsCallback_PluginInit>(initPointer);
                RunOnHostThread(() => initialize(IntPtr.Zero, (byte)plugin.channel_id));
            }
        }

        /// <summary>Input is taken on the host's thread, in the order it was sent, while a session is open.</summary>
        private static void TakeInput(Action keep)
        {
            RunOnHostThread(() =>
            {
                lock (Sync)
                {
                    if (_connected)
                    {
                        keep();
                    }
                }
            });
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

        private static void SendPolicies(Dictionary<string, int> policies)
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

            var message = JsonSerializer.Serialize(new { MessageType = MessageConstant.POLICY_MESSAGE_TYPE, Policies = policies });
            callback(NOTIFICATION_OPTION_CHANNEL, message);
        }

        /// <summary>Proposes the host's webcam resolution, confirms the one the client answers with and acquires the webcam.</summary>
        private static void NegotiateVideoIn()
        {
            WithVideoProperties(ProposedVideoWidth, ProposedVideoHeight, pointer => _proposeVideoInCallback?.Invoke(pointer));
            CGCLVideoProperties taken;
            lock (Sync)
            {
                taken = _connected ? _videoInProperties : null;
            }

            if (taken == null)
            {
                return;
            }

            WithVideoProperties(taken.width, taken.height, pointer => _confirmVideoInCallback?.Invoke(pointer));
            var acquired = _acquireVideoInCallback?.Invoke() == true;
            lock (Sync)
            {
                _videoInAcquired = acquired && _connected;
            }
        }

        private static void WithVideoProperties(int width, int height, Action<IntPtr> use)
        {
            var pointer = Marshal.AllocHGlobal(Marshal.SizeOf<NativeVideoProperties>());
            try
            {
                Marshal.StructureToPtr(new NativeVideoProperties { width = width, height = height }, pointer, false);
                use(pointer);
            }
            finally
            {
                Marshal.FreeHGlobal(pointer);
            }
        }

        /// <summary>The session's audio: the next block of a 440 Hz tone, 32-bit float stereo at 44.1 kHz, counted from the session's start.</summary>
        private static void SendAudioBlock()
        {
            var callback = _audioDataCallback;
            long first;
            lock (Sync)
            {
                if (callback == null || !_connected)
                {
                    return;
                }

                first = _audioFramesSent;
                _audioFramesSent += AudioBlockFrames;
            }

            var samples = new float[AudioBlockFrames * AudioChannels];
            for (var frame = 0; frame < AudioBlockFrames; frame++)
            {
                var value = (float)(0.1 * Math.Sin(2 * Math.PI * ToneFrequency * (first + frame) / AudioSampleRate));
                for (var channel = 0; channel < AudioChannels; channel++)
                {
                    samples[frame * AudioChannels + channel] = value;
                }
            }

            var size = samples.Length * sizeof(float);
            var pointer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(samples, 0, pointer, samples.Length);
                callback(pointer, size);
            }
            finally
            {
                Marshal.FreeHGlobal(pointer);
            }
        }

        /// <summary>The host's pointer, raised as a colour shape.</summary>
        private static void RaiseCursorShape()
        {
            var callback = _mouseCursorCallback;
            if (callback != null)
            {
                HostPointer.WithArrow((pixels, length) => callback(ColorCursorFormat, 1, pixels, 0, 0, HostPointer.Size, HostPointer.Size, (uint)length));
            }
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
