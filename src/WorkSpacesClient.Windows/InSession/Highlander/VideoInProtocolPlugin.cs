/*
 * Lists Media Foundation cameras, checks whether the selected camera natively offers an exact
 * frame size, and streams frames once both Start and StartCamera have been called, in either
 * order. Each of those calls sets its flag under a lock and tries BeginCapture. Whichever call
 * comes second launches a background thread that holds the camera open and hands each frame to
 * HighlanderWrapper.cgcl_send_video until Stop cancels it. The nested MediaFoundation helper
 * starts and shuts down Media Foundation around every enumeration, and it passes each camera to a
 * callback, which decides whether the walk goes on. The device name and resolution chosen
 * beforehand are copied when a capture starts.
 */
using System.Runtime.InteropServices;
using WorkSpacesClient.Binding.Windows.Highlander;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.InSession.Plugins;
using WorkSpacesClient.Common.Protocol;

namespace WorkSpacesClient.Windows.InSession.Highlander
{
    /// <summary>
    /// Webcam redirection through the WSP protocol itself: captures the chosen camera at the resolution the host
    /// proposes once the host acquires it.
    /// </summary>
    public class VideoInProtocolPlugin : IPluginDetails
    {
        /// <summary>
        /// Guards _enabled, _acquired and _capture, which decide together whether a capture thread
        /// gets started.
        /// </summary>
        private readonly object _sync = new object();
        private string _deviceName;
        /// <summary>
        /// Null until AcceptResolution finds a match; Capture then leaves the camera on its default
        /// media type.
        /// </summary>
        private DesiredResolution _resolution;
        private bool _enabled;
        private bool _acquired;
        /// <summary>
        /// Non-null from BeginCapture until Stop, so it also marks that a capture is already
        /// running.
        /// </summary>
        private CancellationTokenSource _capture;

        public string Name => "video_in";

        public int ChannelId => (int)PluginType.VideoIn;

        public PluginType PluginType => PluginType.VideoIn;

        public bool AutoStart => false;

        public Task<bool> AcceptResolution(DesiredResolution resolution)
        {
            // Runs on the thread pool because it enumerates and activates the camera. A null
            // _deviceName tests the first camera. When the check fails, the previously accepted
            // resolution stays.
            return Task.Run(() =>
            {
                var supported = MediaFoundation.Use(_deviceName, activate =>
                    MediaFoundation.WithReader(activate, reader => MediaFoundation.FindType(reader, resolution) != null));
                Log.Debug($"Video in resolution {resolution.Width}x{resolution.Height} supported: {supported}");
                if (supported)
                {
                    _resolution = resolution;
                }

                return supported;
            });
        }

        /// <summary>
        /// Records that the host acquired the camera; nothing streams until Start has also run.
        /// </summary>
        public void StartCamera()
        {
            lock (_sync)
            {
                _acquired = true;
                BeginCapture();
            }
        }

        public void Start()
        {
            lock (_sync)
            {
                _enabled = true;
                BeginCapture();
            }
        }

        /// <summary>
        /// Cancelling only asks the thread to stop, and it notices between frames. _acquired stays
        /// true, so a later Start resumes capture without another StartCamera.
        /// </summary>
        public void Stop()
        {
            lock (_sync)
            {
                _enabled = false;
                _capture?.Cancel();
                _capture = null;
            }
        }

        public void Cleanup()
        {
            Log.Info($"Stop plugin with type: {PluginType} and channel_id: {ChannelId}");
            Stop();
        }

        public Task<IEnumerable<PluginDevice>> GetDevices()
        {
            // The callback returns false for every camera, so Use walks the whole list. Distinct
            // merges cameras with identical names, and each name is passed as both PluginDevice
            // arguments.
            return Task.Run(() =>
            {
                var names = new List<string>();
                MediaFoundation.Use(null, activate =>
                {
                    names.Add(MediaFoundation.FriendlyName(activate));
                    return false;
                });
                return names.Distinct().Select(name => new PluginDevice(name, name));
            });
        }

        public bool UseDevice(string deviceName)
        {
            // With a name, only a camera with exactly that friendly name passes; with null, any
            // camera does. A failed lookup keeps the previous selection.
            var found = MediaFoundation.Use(deviceName, _ => true);
            if (found)
            {
                _deviceName = deviceName;
            }

            Log.Debug($"Video in device {deviceName} selected: {found}");
            return found;
        }

        private void BeginCapture()
        {
            // A second Start or StartCamera while a capture is running returns here without
            // starting another thread.
            if (!_enabled || !_acquired || _capture != null)
            {
                return;
            }

            // The device and resolution are copied, so a later UseDevice or AcceptResolution
            // affects only the next capture after a Stop.
            var capture = _capture = new CancellationTokenSource();
            var deviceName = _deviceName;
            var resolution = _resolution;
            // A background thread, so it does not keep the process alive at exit.
            new Thread(() => Capture(deviceName, resolution, capture.Token)) { IsBackground = true, Name = "WSP video in" }.Start();
        }

        /// <summary>
        /// Keeps Media Foundation started and the camera activated for the whole read loop.
        /// captured is false when no camera matched or an exception was caught inside Use.
        /// </summary>
        private static void Capture(string deviceName, DesiredResolution resolution, CancellationToken token)
        {
            Log.Info($"Video in capture starting on {deviceName ?? "the first camera"}");
            var captured = MediaFoundation.Use(deviceName, activate => MediaFoundation.WithReader(activate, reader =>
            {
                // When no resolution was accepted, or the camera no longer offers it, the reader
                // keeps its default type.
                var type = resolution == null ? null : MediaFoundation.FindType(reader, resolution);
                if (type != null)
                {
                    reader.SetCurrentMediaType(MediaFoundation.FirstVideoStream, IntPtr.Zero, type);
                }

                while (!token.IsCancellationRequested)
                {
                    // ReadSample blocks until the next frame, so the cancellation check runs only
                    // between frames.
                    reader.ReadSample(MediaFoundation.FirstVideoStream, 0, out _, out var flags, out _, out var sample);
                    // Any bit of this mask in the stream flags ends the loop, and capture stops
                    // without any Stop call.
                    if ((flags & MediaFoundation.EndOfStreamOrError) != 0)
                    {
                        break;
                    }

                    // A read may return no sample without ending the stream; such reads are
                    // skipped.
                    if (sample != null)
                    {
                        // Send releases the sample, so the loop must not use it afterwards.
                        MediaFoundation.Send(sample);
                    }
                }

                return true;
            }));
            Log.Info($"Video in capture ended (camera found: {captured})");
        }

        /// <summary>The Media Foundation calls that list the cameras and read their frames.</summary>
        private static class MediaFoundation
        {
            public const uint FirstVideoStream = 0xFFFFFFFC;
            public const uint EndOfStreamOrError = 0x3;
            private const int Version = 0x00020070;
            private static readonly Guid SourceType = new Guid("c60ac5fe-252a-478f-a0ef-bc8fa5f7cad3");
            private static readonly Guid VideoCapture = new Guid("8ac3587a-4ae7-42d8-99e0-0a6013eef90f");
            private static readonly Guid FriendlyNameKey = new Guid("60d0e559-52f8-4fa2-bbce-acdb34a8ec01");
            private static readonly Guid FrameSize = new Guid("1652c33d-d6b2-4012-b834-72030849a37d");
            private static readonly Guid MediaSource = new Guid("279a808d-aec7-40c8-9c6b-a6b492c78a66");

            /// <summary>Runs <paramref name="use"/> on the named camera (the first when null), or on each camera until it returns true.</summary>
            public static bool Use(string deviceName, Func<IMFActivate, bool> use)
            {
                // Lets the outer finally call MFShutdown only after MFStartup has succeeded.
                var started = false;
                try
                {
                    // A failing HRESULT becomes an exception, which the catch below turns into a
                    // logged warning and a false result.
                    Marshal.ThrowExceptionForHR(MFStartup(Version, 0));
                    started = true;
                    MFCreateAttributes(out var attributes, 1);
                    attributes.SetGUID(SourceType, VideoCapture);
                    // devices is a CoTaskMem array of count activation pointers, read one
                    // pointer-width slot at a time.
                    MFEnumDeviceSources(attributes, out var devices, out var count);
                    try
                    {
                        for (var i = 0; i < count; i++)
                        {
                            var activate = (IMFActivate)Marshal.GetObjectForIUnknown(Marshal.ReadIntPtr(devices, i * IntPtr.Size));
                            // A null name matches every camera, so the first camera whose callback
                            // returns true wins. Name comparison is an exact, case-sensitive
                            // string equality.
                            if ((deviceName == null || FriendlyName(activate) == deviceName) && use(activate))
                            {
                                // Returning here still runs both finally blocks, releasing the
                                // array and shutting down Media Foundation before true is
                                // returned.
                                return true;
                            }
                        }
                    }
                    finally
                    {
                        // Releases the enumeration's reference on each pointer, whether the loop
                        // finished, returned early or threw; the runtime wrapper made above holds
                        // its own reference.
                        for (var i = 0; i < count; i++)
                        {
                            Marshal.Release(Marshal.ReadIntPtr(devices, i * IntPtr.Size));
                        }

                        Marshal.FreeCoTaskMem(devices);
                    }
                }
                catch (Exception e)
                {
                    Log.Warning($"Video in devices unavailable: {e.Message}");
                }
                finally
                {
                    if (started)
                    {
                        MFShutdown();
                    }
                }

                return false;
            }

            public static string FriendlyName(IMFActivate activate)
            {
                // Interface methods without PreserveSig throw on a failing HRESULT, for example
                // when the attribute is absent; inside Use, that ends the walk through the catch.
                activate.GetAllocatedString(FriendlyNameKey, out var name, out _);
                return name;
            }

            public static bool WithReader(IMFActivate activate, Func<IMFSourceReader, bool> use)
            {
                var iid = MediaSource;
                // The activated source is shut down in the finally block even when the callback
                // throws.
                activate.ActivateObject(ref iid, out var source);
                try
                {
                    // Null attributes give the reader its default settings.
                    MFCreateSourceReaderFromMediaSource(source, null, out var reader);
                    return use(reader);
                }
                finally
                {
                    activate.ShutdownObject();
                }
            }

            public static IMFMediaType FindType(IMFSourceReader reader, DesiredResolution resolution)
            {
                // The frame-size attribute packs the width into the upper 32 bits and the height
                // into the lower 32 bits. For example, 640x480 gives 640 << 32 | 480 =
                // 2748779069920. The casts through uint keep a negative value from sign-extending.
                var wanted = ((ulong)(uint)resolution.Width << 32) | (uint)resolution.Height;
                // Native types are read by index until GetNativeMediaType returns a negative
                // HRESULT, which ends the list; the first exact match is returned.
                for (uint i = 0; reader.GetNativeMediaType(FirstVideoStream, i, out var type) >= 0; i++)
                {
                    // A type without a readable frame size is skipped.
                    if (type.GetUINT64(FrameSize, out var size) >= 0 && size == wanted)
                    {
                        return type;
                    }
                }

                return null;
            }

            public static void Send(IMFSample sample)
            {
                // A contiguous buffer gives the whole frame as one pointer and length.
                sample.ConvertToContiguousBuffer(out var buffer);
                // The pointer is valid only while the buffer is locked, so the frame is sent
                // before Unlock.
                buffer.Lock(out var data, out _, out var length);
                try
                {
                    HighlanderWrapper.cgcl_send_video(data, (uint)length);
                }
                finally
                {
                    buffer.Unlock();
                    // Buffer and sample are released here even when the send throws.
                    Marshal.ReleaseComObject(buffer);
                    Marshal.ReleaseComObject(sample);
                }
            }

            [DllImport("mfplat.dll")]
            private static extern int MFStartup(int version, int flags);

            [DllImport("mfplat.dll")]
            private static extern int MFShutdown();

            /// <summary>
            /// PreserveSig false makes the marshaller throw on a failing HRESULT; MFStartup and
            /// MFShutdown instead return the raw code.
            /// </summary>
            [DllImport("mfplat.dll", PreserveSig = false)]
            private static extern void MFCreateAttributes(out IMFAttributes attributes, int initialSize);

            [DllImport("mf.dll", PreserveSig = false)]
            private static extern void MFEnumDeviceSources(IMFAttributes attributes, out IntPtr devices, out int count);

            [DllImport("mfreadwrite.dll", PreserveSig = false)]
            private static extern void MFCreateSourceReaderFromMediaSource([MarshalAs(UnmanagedType.IUnknown)] object source, IMFAttributes attributes, out IMFSourceReader reader);
        }

        // Vtable slots the plugin does not call are kept as placeholders so the ones it calls sit at their place.
        [ComImport, Guid("2cd2d921-c447-44a7-a13c-4adabfc247e3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IMFAttributes
        {
            void _0(); void _1(); void _2(); void _3(); void _4(); void _5(); void _6(); void _7(); void _8(); void _9();
            void _10(); void _11(); void _12(); void _13(); void _14(); void _15(); void _16(); void _17(); void _18(); void _19(); void _20();
            /// <summary>
            /// Twenty-one placeholders put SetGUID in the twenty-second slot after IUnknown's
            /// methods.
            /// </summary>
            void SetGUID([MarshalAs(UnmanagedType.LPStruct)] Guid key, [MarshalAs(UnmanagedType.LPStruct)] Guid value);
        }

        [ComImport, Guid("7FEE9E9A-4A89-47a6-899C-B6A53A70FB67"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IMFActivate
        {
            void _0(); void _1(); void _2(); void _3(); void _4(); void _5(); void _6(); void _7(); void _8(); void _9();
            /// <summary>
            /// Ten placeholders put this method in the eleventh slot.
            /// </summary>
            void GetAllocatedString([MarshalAs(UnmanagedType.LPStruct)] Guid key, [MarshalAs(UnmanagedType.LPWStr)] out string value, out int length);
            void _11(); void _12(); void _13(); void _14(); void _15(); void _16(); void _17(); void _18(); void _19();
            void _20(); void _21(); void _22(); void _23(); void _24(); void _25(); void _26(); void _27(); void _28(); void _29();
            /// <summary>
            /// Twenty more placeholders follow, so ActivateObject and ShutdownObject take the next
            /// two slots in that order.
            /// </summary>
            void ActivateObject(ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object instance);
            void ShutdownObject();
        }

        [ComImport, Guid("44ae0fa8-ea31-4109-8d2e-4cae4997c555"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IMFMediaType
        {
            void _0(); void _1(); void _2(); void _3(); void _4();
            /// <summary>
            /// PreserveSig returns the HRESULT, so FindType can test for a missing attribute
            /// without catching an exception.
            /// </summary>
            [PreserveSig] int GetUINT64([MarshalAs(UnmanagedType.LPStruct)] Guid key, out ulong value);
        }

        [ComImport, Guid("70ae66f2-c809-4e4f-8915-bdcb406b7993"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IMFSourceReader
        {
            void _0(); void _1();
            /// <summary>
            /// PreserveSig here lets a failing index end the loop in FindType rather than throw.
            /// </summary>
            [PreserveSig] int GetNativeMediaType(uint streamIndex, uint mediaTypeIndex, out IMFMediaType mediaType);
            void _3();
            void SetCurrentMediaType(uint streamIndex, IntPtr reserved, IMFMediaType mediaType);
            void _5();
            /// <summary>
            /// This method throws on a failing HRESULT, and the exception ends a running capture
            /// through the catch in Use.
            /// </summary>
            void ReadSample(uint streamIndex, uint controlFlags, out uint actualStreamIndex, out uint streamFlags, out long timestamp, out IMFSample sample);
        }

        [ComImport, Guid("c40a00f2-b93a-4d80-ae8c-5a1c634f58e4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IMFSample
        {
            void _0(); void _1(); void _2(); void _3(); void _4(); void _5(); void _6(); void _7(); void _8(); void _9();
            void _10(); void _11(); void _12(); void _13(); void _14(); void _15(); void _16(); void _17(); void _18(); void _19();
            void _20(); void _21(); void _22(); void _23(); void _24(); void _25(); void _26(); void _27(); void _28(); void _29();
            void _30(); void _31(); void _32(); void _33(); void _34(); void _35(); void _36(); void _37();
            void ConvertToContiguousBuffer(out IMFMediaBuffer buffer);
        }

        [ComImport, Guid("045FA593-8799-42b8-BC8D-8968C6453507"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IMFMediaBuffer
        {
            /// <summary>
            /// Lock and Unlock are the first methods after IUnknown, so no placeholders precede
            /// them.
            /// </summary>
            void Lock(out IntPtr buffer, out int maxLength, out int currentLength);
            void Unlock();
        }
    }
}
