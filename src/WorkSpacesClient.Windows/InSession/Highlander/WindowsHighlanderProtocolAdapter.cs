/*
 * Connects a Windows client to a remote session through the HighlanderWrapper SDK, sends keyboard
 * and mouse input to it, and turns its callbacks into window, audio, cursor and device updates. A
 * connection starts in one of three Initialize methods. Each one builds a screen layout from the
 * window manager's topologies, registers the delegate fields with the wrapper, calls _state.Begin,
 * then cgcl_connect, and disposes the connection parameters afterwards. When the SDK reports a
 * screen layout, the window manager's image buffers and strides are written into the frame buffer
 * list on the main thread; later dirty-rectangle updates refresh those windows by index. Audio
 * frames go to the output audio engine and cursor shapes become WinForms cursors. A smart card
 * plugin may be loaded before a broker connect, and is stopped on connection, disconnection or a
 * ready host state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;
using Newtonsoft.Json;
using WorkSpacesClient.Binding.Windows.Highlander;
using WorkSpacesClient.Binding.Windows.Highlander.Adapters;
using WorkSpacesClient.Common.Constants;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.Services;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.InSession.Audio;
using WorkSpacesClient.Common.InSession.Highlander;
using WorkSpacesClient.Common.InSession.Highlander.Message;
using WorkSpacesClient.Common.InSession.Plugins;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;
using WorkSpacesClient.Common.Utils;
using WorkSpacesClient.Windows.WindowManager;
using WindowsInputKeyboardMap = WorkSpacesClient.Windows.InSession.Keyboard.KeyboardMap;
using WindowsMouseCursorManager = WorkSpacesClient.Windows.InSession.Mouse.CursorManager;

namespace WorkSpacesClient.Windows.InSession.Highlander {
    /// <summary>
    /// One object serves as the protocol adapter, the input, settings, setup, topology and lock-key
    /// adapters, and also the IAVPlugin, so AVPlugin returns this same instance.
    /// </summary>
    public class WindowsHighlanderProtocolAdapter : HighlanderProtocolAdapterBase, IProtocolAdapter, IKeyboardEventProtocolAdapter, IMouseEventProtocolAdapter, IProtocolSettingsAdapter, ISetupProtocolAdapter, ITopologyUpdateProtocolAdapter, IKeyboardLockKeySyncAdapter, IAVPlugin, IDisposable {
        private readonly IWpfWindowManager _windowManager;
        /// <summary>
        /// Built once from the device base directory. The broker and config-only connects always
        /// pass it as config_file; InitializeConnection uses it as a fallback.
        /// </summary>
        private string _wspConfigFile;
        private HighlanderPluginLoader _highlanderPluginLoader;
        private IOutputAudioEngine _outputAudioEngine;
        /// <summary>
        /// Raised only from HostStateCallback, when the host state equals HOST_STATE_CODE_READY.
        /// </summary>
        private readonly HostConnectedEvent _hostConnectedEvent;
        
        // Callbacks for the Highlander Adapter to wire in and receive data from the AVPlugins
        private CsCallback_ImageDeltaCallback            _imageCallback;
        /// <summary>
        /// These fields are assigned in the constructor and handed to the wrapper in
        /// RegisterCallbacks. Keeping them in fields means the adapter holds a reference to the
        /// same delegate objects for as long as it lives, not just during the register call.
        /// </summary>
        private CsCallback_AudioDataCallback             _audioDataCallback;
        private CsCallback_ConnectionCallback            _connectionCallback;
        private CsCallback_MouseIconChangedCallback      _mouseIconChangedCallback;
        private CsCallback_ScreenLayoutChangedCallback   _screenResizeCallback;
        private CsCallback_ScreenDeltaCallback           _screenDeltaCallback;
        private CsCallback_DisconnectionCallback         _disconnectionCallback;
        private CsCallback_NetworkStateCallback          _networkStateCallback;
        private CsCallback_HostStateCallback             _hostStateCallback;
        private CsCallback_NotificationCallback          _notificationCallback;

        // Callbacks for Audio In setup 
        private CsCallback_CGCLProposeAudioPropertiesCallback _audioInProposePropertiesCallback;
        /// <summary>
        /// Of the audio-in handlers, only acquire has a body, and it always returns true.
        /// </summary>
        private CsCallback_CGCLConfirmAudioPropertiesCallback _audioInConfirmPropertiesCallback;
        private CsCallback_CGCLAcquireActuatedAudioInCallback _audioInAcquireCallback;
        private CsCallback_CGCLReleaseActuatedAudioInCallback _audioInReleaseCallback;
        private CsCallback_CGCLRescindActuatedAudioInCallback _audioInRescindCallback;

        // Callbacks for Video In setup 
        private CsCallback_CGCLProposeVideoPropertiesCallback _videoInProposePropertiesCallback;
        /// <summary>
        /// Of the video-in handlers, propose passes the resolution to the camera plugin and acquire
        /// starts the camera; the others do nothing.
        /// </summary>
        private CsCallback_CGCLConfirmVideoPropertiesCallback _videoInConfirmPropertiesCallback;
        private CsCallback_CGCLAcquireActuatedVideoInCallback _videoInAcquireCallback;
        private CsCallback_CGCLReleaseActuatedVideoInCallback _videoInReleaseCallback;
        private CsCallback_CGCLRescindActuatedVideoInCallback _videoInRescindCallback;

        public IAVPlugin AVPlugin => this;

        /// <summary>
        /// _device is inherited and is read at the config path line. The base constructor runs
        /// before this body, so the path is combined after the base class has been set up.
        /// </summary>
        public WindowsHighlanderProtocolAdapter(
            IWpfWindowManager windowManager,
            ISessionManager sessionManager,
            IOutputAudioEngine audioEngine,
            IDevice device,
            HostConnectedEvent hostConnectedEvent,
            IHighlanderWrapper highlanderWrapper,
            IHighlanderMessageParser<HighlanderMessageBase> parser) :
            base(windowManager, sessionManager, device, highlanderWrapper, parser) {
            _windowManager = windowManager;
            _outputAudioEngine = audioEngine;
            _hostConnectedEvent = hostConnectedEvent;
            _wspConfigFile = System.IO.Path.Combine(_device.BaseDirectory, Common.Constants.Constants.HighlanderConstants.HighlanderConfigIniFile);
            SetLogLocation();

            // Create Plugin Management Tools
            _highlanderPluginLoader = new HighlanderPluginLoader(windowManager);
            // Both this field and the base class field refer to the one loader object.
            _higlanderPluginLoaderBase = _highlanderPluginLoader;

            // Create Callbacks
            _connectionCallback = ConnectionCallback;
            _disconnectionCallback = DisconnectionCallback;
            _networkStateCallback = NetworkStateCallback;
            _hostStateCallback = HostStateCallback;
            _audioDataCallback = AudioCallback;
            _mouseIconChangedCallback = MouseChangedCallback;
            _screenResizeCallback = ScreenLayoutChangedCallback;
            _screenDeltaCallback = ScreenDeltaCallback;
            _notificationCallback = NotificationCallBack;

            // Create Audio In Callbacks
            _audioInProposePropertiesCallback = AudioInPropertiesProposeCallback;
            _audioInConfirmPropertiesCallback = AudioInPropertiesConfirmCallback;
            _audioInAcquireCallback = AudioInAcquireCallback;
            _audioInReleaseCallback = AudioInReleaseCallback;
            _audioInRescindCallback = AudioInRescindCallback;

            // Create Video In Callbacks
            _videoInProposePropertiesCallback = VideoInPropertiesProposeCallback;
            _videoInConfirmPropertiesCallback = VideoInPropertiesConfirmCallback;
            _videoInAcquireCallback = VideoInAcquireCallback;
            _videoInReleaseCallback = VideoInReleaseCallback;
            _videoInRescindCallback = VideoInRescindCallback;
        }

        /// <summary>
        /// Input is silently dropped while the base state says the SDK cannot be used. The scan
        /// code and extended flag are packed into one int before dispatch, so the queued action
        /// only captures that int; 1 marks a press.
        /// </summary>
        public void ScanCodeDown(uint scancode, bool isExtended) {
            if (!_state.CanInteractWithSdk())
                return;

            int lParamInt = HighlanderHelpers.ConstructWindowsKeyDownStructToSendScanCodes(scancode, isExtended);
            _keyboardEventDispatcher.Dispatch(() => {
                HighlanderWrapper.send_key(lParamInt, 1);
            });
        }

        /// <summary>
        /// Uses the same packing helper as the key-down path; the release is signalled only by the
        /// 0 passed to send_key.
        /// </summary>
        public void ScanCodeUp(uint scancode, bool isExtended) {
            if (!_state.CanInteractWithSdk())
                return;

            int lParamInt = HighlanderHelpers.ConstructWindowsKeyDownStructToSendScanCodes(scancode, isExtended);
            _keyboardEventDispatcher.Dispatch(() => {
                HighlanderWrapper.send_key(lParamInt, 0);
            });
        }

        /// <summary>
        /// Virtual key codes are sent as they are, with no packing; 1 means pressed and 0 means
        /// released.
        /// </summary>
        public override void VirtualKeyCodeDown(int keycode) {
            if (!_state.CanInteractWithSdk())
                return;

            _keyboardEventDispatcher.Dispatch(() => {
                _highlanderWrapper.send_key(keycode, 1);
            });
        }

        public override void VirtualKeyCodeUp(int keycode) {
            if (!_state.CanInteractWithSdk())
                return;

            _keyboardEventDispatcher.Dispatch(() => {
                _highlanderWrapper.send_key(keycode, 0);
            });
        }

        /// <summary>
        /// A smart card login is detected either from the current session or from the broker
        /// resource. In that case the option channel is set to null and the smart card plugin is
        /// loaded before connecting.
        /// </summary>
        public override void InitializeConnectionUsingWsBrokerResource() {
            // Do SmartCard setup if needed
            if (SessionManager?.CurrentSession?.SessionLoginType() == Common.Entity.LoginType.SmartCard || _wsbrokerResource?.HomerunLoginType == Common.Entity.LoginType.SmartCard) {
                SetOptionControlSchemeChannel(null); // Disable option channel if Smart Card Login
                _highlanderPluginLoader.LoadSmartCardPlugin();
            }

            // The layout is built and the callbacks are registered before cgcl_connect, so the
            // wrapper has every handler in place when the connect begins.
            CGCLScreenLayout screenLayout = GetScreenLayout();
            RegisterCallbacks();

            // Unlike InitializeConnection, the host username and password are null here, and
            // auth_blob carries the broker blob, converted from a SecureString to a plain string.
            CGCLConnectionParams connectParams = new() {
                auth_blob = StringUtils.FromSecureString(_wsbrokerResource.AuthBlob),
                cgs_id = _wsbrokerResource.CgsId,
                host_addr = _wsbrokerResource.CghAddress,
                host_username = null,
                host_password = null,
                host_domain = _wsbrokerResource.Domain,
                turn_addr = _wsbrokerResource.StunAddress,
                turn_creds = _wsbrokerResource.StunCreds,
                turn_user = _wsbrokerResource.StunUser,
                config_file = _wspConfigFile,
                session_id = _wsbrokerResource.HighlanderSessionId,
                websocket_addr = _wsbrokerResource.CgsAddress,
                screen_layout = screenLayout,
            };
            _state.Begin();
            HighlanderWrapper.cgcl_connect(connectParams);
            // The broker resource is cleared once connect returns. Calling this again without a
            // new resource throws at the AuthBlob read, because that access has no null check.
            _wsbrokerResource = null;
            // The parameters are disposed only after cgcl_connect returns; they are not used
            // again.
            connectParams.Dispose();
        }

        /// <summary>
        /// All three Initialize methods call this before cgcl_connect. It registers ten session
        /// callbacks, then five audio-in and five video-in callbacks. The log records which managed
        /// thread did the registration.
        /// </summary>
        private void RegisterCallbacks() {
            Log.Info($"ThreadId:{Thread.CurrentThread.ManagedThreadId}, Registering Callbacks.");
            HighlanderWrapper.register_audio_data_callback(_audioDataCallback);
            HighlanderWrapper.register_connection_callback(_connectionCallback);
            HighlanderWrapper.register_disconnection_callback(_disconnectionCallback);
            HighlanderWrapper.register_hoststate_callback(_hostStateCallback);
            HighlanderWrapper.register_image_delta_callback(_imageCallback);
            HighlanderWrapper.register_mouse_cursor_callback(_mouseIconChangedCallback);
            HighlanderWrapper.register_network_state_callback(_networkStateCallback);
            HighlanderWrapper.register_screen_layout_changed_callback(_screenResizeCallback);
            HighlanderWrapper.register_screen_delta_callback(_screenDeltaCallback);
            HighlanderWrapper.register_notification_callback(_notificationCallback);

            // Register the callbacks for Audio-In, and the associated RPC
            HighlanderWrapper.cgcl_register_propose_audio_in_properties_callback(_audioInProposePropertiesCallback);
            HighlanderWrapper.cgcl_register_confirm_audio_in_properties_callback(_audioInConfirmPropertiesCallback);
            HighlanderWrapper.cgcl_register_acquire_actuated_audio_in_callback(_audioInAcquireCallback);
            HighlanderWrapper.cgcl_register_rescind_actuated_audio_in_callback(_audioInRescindCallback);
            HighlanderWrapper.cgcl_register_release_actuated_audio_in_callback(_audioInReleaseCallback);

            // Register the callbacks for Video-In, and the associated RPC
            HighlanderWrapper.cgcl_register_propose_video_in_properties_callback(_videoInProposePropertiesCallback);
            HighlanderWrapper.cgcl_register_confirm_video_in_properties_callback(_videoInConfirmPropertiesCallback);
            HighlanderWrapper.cgcl_register_acquire_actuated_video_in_callback(_videoInAcquireCallback);
            HighlanderWrapper.cgcl_register_rescind_actuated_video_in_callback(_videoInRescindCallback);
            HighlanderWrapper.cgcl_register_release_actuated_video_in_callback(_videoInReleaseCallback);
        }

        /// <summary>
        /// Connects with explicit credentials and addresses from _highlanderResource. Unlike the
        /// broker path, that resource is not cleared afterwards.
        /// </summary>
        public override void InitializeConnection() {
            CGCLScreenLayout screenLayout = GetScreenLayout();
            RegisterCallbacks();

            CGCLConnectionParams connectParams = new() {
                auth_blob = null,
                cgs_id = _highlanderResource.CgsId,
                host_addr = _highlanderResource.CghAddress,
            };
            // An empty username falls back to the default account name. For example, Username ""
            // sends "Administrator".
            connectParams.host_username = string.IsNullOrEmpty(_highlanderResource.Username) ? "Administrator" : _highlanderResource.Username;
            connectParams.host_password = _highlanderResource.Password;
            connectParams.host_domain = _highlanderResource.Domain;
            connectParams.turn_addr = _highlanderResource.StunAddress;
            // Empty STUN credentials and usernames are sent as null rather than as empty strings.
            connectParams.turn_creds = string.IsNullOrEmpty(_highlanderResource.StunCredentials) ? null : _highlanderResource.StunCredentials;
            connectParams.turn_user = string.IsNullOrEmpty(_highlanderResource.StunUsername) ? null : _highlanderResource.StunUsername;
            // The resource's ConfigFile is used only when StunCredentials is non-empty and
            // ConfigFile is not blank. For example, with StunCredentials "", _wspConfigFile is
            // sent whatever ConfigFile holds.
            connectParams.config_file = string.IsNullOrEmpty(_highlanderResource.StunCredentials) || string.IsNullOrWhiteSpace(_highlanderResource.ConfigFile) ? _wspConfigFile : _highlanderResource.ConfigFile;
            connectParams.session_id = _highlanderResource.HighlanderSessionId;
            connectParams.websocket_addr = _highlanderResource.CgsAddress;
            connectParams.screen_layout = screenLayout;

            _state.Begin();
            HighlanderWrapper.cgcl_connect(connectParams);
            connectParams.Dispose();
        }

        /// <summary>
        /// Everything except the layout comes from the config file. A fresh GUID gives each call
        /// its own session_id.
        /// </summary>
        public override void InitializeTripleConnectionViaConfig() {
            CGCLScreenLayout screenLayout = GetScreenLayout();
            RegisterCallbacks();

            CGCLConnectionParams connectParams = new() {
                config_file = _wspConfigFile,
                session_id = Guid.NewGuid().ToString(),
                screen_layout = screenLayout
            };

            _state.Begin();
            HighlanderWrapper.cgcl_connect(connectParams);
            connectParams.Dispose();
        }

        /// <summary>
        /// The screen count is the topology count cast to uint, and the screens keep the order of
        /// GetProtocolTopologies. The same list drives both fields, so they agree.
        /// </summary>
        private CGCLScreenLayout GetScreenLayout() {
            List<Topology> topologies = _windowManager.GetProtocolTopologies();
            return new CGCLScreenLayout {
                number_of_screens = (uint)topologies.Count,
                flags = 0,
                screens = HighlanderTopologyMapper.MapTopologiesToWsp(topologies)
            };
        }

        /// <summary>
        /// The smart card plugin is stopped before the base handler runs, and vk_type is set only
        /// after the base handler returns.
        /// </summary>
        protected override void ConnectionCallback() {
            _highlanderPluginLoader.StopSmartCardPlugin();
            base.ConnectionCallback();
            HighlanderWrapper.vk_type = 1;
        }

        /// <summary>
        /// Stops the smart card plugin on disconnect too, so it is not left running when a login
        /// fails.
        /// </summary>
        protected override void DisconnectionCallback(int reasonCode) {
            _highlanderPluginLoader.StopSmartCardPlugin();
            base.DisconnectionCallback(reasonCode);
        }

        /// <summary>
        /// The base handler always runs first. Only the ready code stops the smart card plugin and
        /// raises the host-connected event; other states go to the base handler alone.
        /// </summary>
        protected override void HostStateCallback(int hostState) {
            base.HostStateCallback(hostState);
            if (hostState == HighlanderWrapper.HOST_STATE_CODE_READY) {
                _highlanderPluginLoader.StopSmartCardPlugin();
                _hostConnectedEvent.RaiseHostConnected();
            }
        }

        /// <summary>
        /// Turns the native layout into topologies, stores them for metrics, and reads as many
        /// frame buffer entries as there are topologies. The window work is queued onto the main
        /// thread.
        /// </summary>
        protected void ScreenLayoutChangedCallback(IntPtr screenLayout, IntPtr frameBufferPtr) {
            if (screenLayout == 24) // WSP gave us a garbage pointer as their screen layout. Time to crash in a hopefully diagnosable place.
            {
                Log.Debug("Fatal Error: Bad pointer provided by WSP SDK for screen layout. About to Crash Hard.");
            }

            // Note 1:
            // For units:
            // Position is the top left corner of the first monitor has a position of 0,0. The other monitors position coordinates are relative to the first one.
            // The Screen Dimension units are in pixels. These pixels are logical pixels not physical pixels.
            List<Topology> topologies = HighlanderTopologyMapper.MapCgclScreenLayoutToTopologies(screenLayout);

            metricsHelper.LatestTopology = topologies;
            List<CGCLFrameBuffer> buffers = HighlanderTopologyMapper.MapBufferListFromCGCLFrameBufferArray(frameBufferPtr, topologies.Count);
            Log.Debug($"WSP Screen Layout Change Callback: Count of Displays {topologies.Count}");

            _windowManager.ExecuteOnMainThread(() => {
                _windowManager.RealignWindowOrderBasedOnRetrievedTopologies(topologies);
                // The loop stops at the smaller of the window count and the topology count. For
                // example, with 3 topologies and 2 windows, only buffers[0] and buffers[1] get a
                // buffer and stride.
                for (int i = 0; i < _windowManager.GetInsessionWindowCount() && i < topologies.Count; i++) {
                    Topology topology = topologies[i];
                    _windowManager.UpdateWindowViewSize(i, topology.ScreenArea);
                    _windowManager.SetAgentPerceivedWindowDimension(i, topology.ScreenArea);
                    // The image source is reset before GetImageBuffer is read, so the buffer
                    // handed over belongs to the window's newly sized view.
                    _windowManager.ResetImageSource(i);
                    buffers[i].buffer = _windowManager.GetImageBuffer(i);
                    // Stride assumes 4 bytes per pixel. For example, a width of 1920 gives 7680
                    // bytes per row.
                    buffers[i].stride = topology.ScreenArea.Width * 4;
                }
            });

            // Set once ExecuteOnMainThread returns, whether or not the queued window work has
            // finished by then.
            _sizeCallbackOnce = true;
        }

        /// <summary>
        /// The native pointer and sample count go straight to the output engine; no copy is made
        /// here.
        /// </summary>
        public void AudioCallback(IntPtr data, int sampleSetSize) {
            _outputAudioEngine.AddFrames(data, sampleSetSize);
        }

        /// <summary>
        /// Builds a cursor from native shape data. COLOR shapes become an image cursor and MONO
        /// shapes a masked cursor. Any other format leaves cursor null, and UpdateCursor is still
        /// called with null.
        /// </summary>
        public void MouseChangedCallback(
            byte format,
            uint cursorid,
            IntPtr data,
            uint hotSpotX,
            uint hotSpotY,
            uint width,
            uint height,
            uint datasize) {
            System.Windows.Forms.Cursor cursor = null;

            // Map Pointer to Shape Data
            ShapeData shapedata = HighlanderCursorCallbackMapper.MapPointerToShapeDataHighlander(
                format, data, hotSpotX, hotSpotY, width, height, datasize);
            shapedata.LogCursorSummary();

            if (shapedata.CursorFormat == CursorFormat.COLOR)
                cursor = WindowsMouseCursorManager.CreateImageCursor(shapedata);

            if (shapedata.CursorFormat == CursorFormat.MONO) {
                // http://oreilly.com/catalog/opengl/book/appendix-g.html
                shapedata.LogCursor();
                MaskedShapeData maskedShapeData = new(shapedata);
                // The mono data holds the AND mask and then the XOR mask stacked vertically, so
                // each mask is half the reported height.
                maskedShapeData.Height = shapedata.Height / 2;
                // Each mask row uses one bit per pixel. For example, for a 32x64 mono shape,
                // lineBytes is 4 and the mask height is 32. The first 128 bytes become AndData and
                // the rest become XorData.
                uint lineBytes = width / 8;

                maskedShapeData.ApplyEdgeBuffer = false;

                maskedShapeData.AndData =
                    shapedata.Data.Take((int)(lineBytes * (maskedShapeData.Height))).ToArray();
                maskedShapeData.XorData =
                    shapedata.Data.Skip((int)(lineBytes * (maskedShapeData.Height))).ToArray();

                cursor = WindowsMouseCursorManager.CreateMaskedCursor(maskedShapeData);
            }

            this._windowManager.UpdateCursor(cursor);
        }

        /// <summary>
        /// A fixed limit of four screens for this adapter.
        /// </summary>
        public int MaxNumberOfScreens => 4;
        /// <summary>
        /// An explicit interface implementation, so it can only be reached through
        /// IProtocolSettingsAdapter.
        /// </summary>
        string IProtocolSettingsAdapter.ConnectionType => "";

        /// <summary>
        /// When no video plugin is loaded, an already completed task with an empty list is returned
        /// instead of null.
        /// </summary>
        public Task<IEnumerable<PluginDevice>> GetVideoDevices() {
            if (_highlanderPluginLoader.VideoInPlugin == null)
                return Task.FromResult(Enumerable.Empty<PluginDevice>());
            return _highlanderPluginLoader.VideoInPlugin.GetDevices();
        }

        public IEnumerable<UsbDevice> GetUsbDevices() {
            if (_highlanderPluginLoader.USBRemoterPlugin == null)
                return Enumerable.Empty<UsbDevice>();
            return _highlanderPluginLoader.USBRemoterPlugin.GetUsbDevices();
        }

        /// <summary>
        /// Uses SetDevice, so a missing plugin gives false and a null name just stops the camera
        /// plugin.
        /// </summary>
        public bool SetVideoDevice(string videoDevice) {
            return SetDevice(_highlanderPluginLoader.VideoInPlugin, videoDevice);
        }

        /// <summary>
        /// Unlike GetUsbDevices, this calls the USB plugin directly, so the plugin must be loaded;
        /// the same holds for DisableUsbDevice.
        /// </summary>
        public bool EnableUsbDevice(string usbDevice) {
            return _highlanderPluginLoader.USBRemoterPlugin.EnableUsbDevice(usbDevice);
        }

        public bool DisableUsbDevice(string usbDevice) {
            return _highlanderPluginLoader.USBRemoterPlugin.DisableUsbDevice(usbDevice);
        }

        /// <summary>
        /// True only when the USB plugin is loaded but not started. A missing plugin gives false.
        /// </summary>
        public bool CanInstallUsbDriver() {
            // Use to determine whether to show 'Install USB driver' option
            return (_highlanderPluginLoader.USBRemoterPlugin != null && _highlanderPluginLoader.USBRemoterPlugin.Started == false);
        }

        /// <summary>
        /// Runs the USB driver setup with "install", elevated through the runas verb, and waits for
        /// it to exit. No await occurs, so the whole install runs on the caller's thread before the
        /// task is returned. The exit code is not checked; the result is whether the plugin is
        /// started afterwards, which requires the USB plugin to be loaded.
        /// </summary>
        public async Task<bool> InstallUsbDriver() {
            Log.Info("Installing WSP USB Drivers");
            ProcessStartInfo processStartInfo = new() {
                FileName = "wspusb\\setup_server.exe",
                Arguments = "install",
                UseShellExecute = true,
                Verb = "runas" //https://learn.microsoft.com/en-us/dotnet/framework/winforms/advanced/how-to-identify-from-within-an-application-that-elevation-is-required
            };

            using Process process = new() {
                StartInfo = processStartInfo,
            };

            process.Start();
            process.WaitForExit();
            Log.Info("Installing WSP USB Drivers Completed");

            // Restart the plugin, since the drivers might now be installed
            if (_highlanderPluginLoader.USBRemoterPlugin.Started == false) {
                Log.Info("Starting USB Plugin after installing the drivers");
                _highlanderPluginLoader.USBRemoterPlugin.Start();
            }

            return _highlanderPluginLoader.USBRemoterPlugin.Started;
        }

        /// <summary>
        /// The plugin is always stopped first. A null device name returns true and leaves it
        /// stopped. An invalid name returns false and also leaves it stopped. The plugin is
        /// restarted only when UseDevice accepts the name.
        /// </summary>
        private bool SetDevice(IPluginDetails plugin, string deviceName) {
            if (plugin == null)
                return false;

            plugin.Stop();

            if (deviceName == null)
                return true;

            bool deviceValid = plugin.UseDevice(deviceName);
            if (deviceValid)
                plugin.Start();
            return deviceValid;
        }

        /// <summary>
        /// Reads the given number of dirty rectangles from the native pointer and combines them
        /// into one rectangle for the base class.
        /// </summary>
        protected override Rectangle GetFinalRect(IntPtr dirtyRectanglesPtr, int numberOfRectangles) {
            return HighlanderMappers.GetCompleteDirtyRectangle(HighlanderMappers.DirtyRectanglesFromHighlander(dirtyRectanglesPtr, numberOfRectangles));
        }

        /// <summary>
        /// Counts a refreshed frame for this screen index before redrawing the window area. The
        /// data pointer is not read here.
        /// </summary>
        protected override void UpdateDisplayInDirtyRect(int index, IntPtr data, Rectangle? dirtyRect) {
            metricsHelper.NewFrameRefresh(index);
            _windowManager.RefreshScreen(index, dirtyRect);
        }

        /// <summary>
        /// Unchanged lock states send nothing. A changed state sends a key press and a release of
        /// the matching virtual key, so the remote side sees one toggle. An unknown lock key only
        /// logs a warning.
        /// </summary>
        protected override void SyncLockKey(Common.Protocol.ProtocolAdapter.LockKey lockKey, bool stateChanged) {
            if (!stateChanged) {
                return;
            }
            int virtualKeyCode;
            switch (lockKey) {
            case Common.Protocol.ProtocolAdapter.LockKey.NUMLOCK:
                virtualKeyCode = WindowsInputKeyboardMap.MapKeyToVirtualKeyCode(Key.NumLock);
                break;
            case Common.Protocol.ProtocolAdapter.LockKey.SCROLLLOCK:
                virtualKeyCode = WindowsInputKeyboardMap.MapKeyToVirtualKeyCode(Key.Scroll);
                break;
            case Common.Protocol.ProtocolAdapter.LockKey.CAPSLOCK:
                virtualKeyCode = WindowsInputKeyboardMap.MapKeyToVirtualKeyCode(Key.CapsLock);
                break;
            case Common.Protocol.ProtocolAdapter.LockKey.KANALOCK:
                virtualKeyCode = WindowsInputKeyboardMap.MapKeyToVirtualKeyCode(Key.KanaMode);
                break;
            default:
                Log.Warning("Entered WSP SyncLockKey without a valid lock key");
                return;

            }
            VirtualKeyCodeDown(virtualKeyCode);
            VirtualKeyCodeUp(virtualKeyCode);
        }

        /// <summary>
        /// Offsets the window-relative point by the agent-perceived rectangle's origin. For
        /// example, a rectangle at (1920,0) and a point at (100,50) give (2020,50).
        /// </summary>
        protected override void CaculateMousePos(int x, int y, Rectangle agentPerceivedRect, out int mousex, out int mousey) {
            mousex = agentPerceivedRect.X + x;
            mousey = agentPerceivedRect.Y + y;
        }

        /// <summary>
        /// Registered in RegisterCallbacks but takes no action; the same holds for the other empty
        /// audio-in and video-in handlers.
        /// </summary>
        private void AudioInRescindCallback() {
        }

        private void AudioInPropertiesConfirmCallback(IntPtr audiopropertiesptr) {
        }

        private void AudioInPropertiesProposeCallback(IntPtr audiopropertiesptr) {
        }

        private void VideoInPropertiesConfirmCallback(IntPtr videopropertiesptr) {
        }

        /// <summary>
        /// Logs the proposed size and, if the plugin is a VideoInProtocolPlugin, blocks on .Result
        /// until it accepts that resolution; the result is discarded. The same properties are then
        /// proposed back to the SDK, even when no such plugin exists.
        /// </summary>
        private void VideoInPropertiesProposeCallback(IntPtr videopropertiesptr) {
            CGCLVideoProperties properties = new(videopropertiesptr, false);
            Log.Debug($"VideoInPropertiesProposeCallback Width[{properties.width}] Height[{properties.height}]");
            VideoInProtocolPlugin plugin = _highlanderPluginLoader.VideoInPlugin as VideoInProtocolPlugin;
            _ = plugin?.AcceptResolution(new DesiredResolution(properties.width, properties.height)).Result;
            HighlanderWrapper.cgcl_propose_video_in_properties(properties);
        }

        private void VideoInReleaseCallback() {
        }

        /// <summary>
        /// Starts the camera only if the loaded plugin is a VideoInProtocolPlugin, but always
        /// reports success to the SDK.
        /// </summary>
        private bool VideoInAcquireCallback() {
            VideoInProtocolPlugin plugin = _highlanderPluginLoader.VideoInPlugin as VideoInProtocolPlugin;
            plugin?.StartCamera();
            return true;
        }

        private void VideoInRescindCallback() {
        }

        private void AudioInReleaseCallback() {
        }

        /// <summary>
        /// Always reports success; no audio-in device is started here.
        /// </summary>
        private bool AudioInAcquireCallback() {
            return true;
        }
    }
}
