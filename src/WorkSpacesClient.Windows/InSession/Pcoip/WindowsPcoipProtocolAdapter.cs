/*
 * Connects the client's window, keyboard, mouse, USB and metrics layers to a native PCoIP core
 * through wrapper calls. SetResource and SetMetricsTracker must run before Initialize, because
 * Initialize reads the prepared resource and starts the tracker. Initialize sets up logging,
 * registers native callbacks and connects. From then on the callbacks drive the state: connection
 * changes toggle _isConnected and the reconnect UI, and topology changes rebind a pixel buffer for
 * each display on the main thread. Frame, cursor, keyboard and USB callbacks refresh screens,
 * cursors, lock keys and a locked device list. Every callback returns early while _isInitialized
 * is false, and DisconnectSession clears that flag exactly once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using InSession.Pcoip;
using InSession.WSE;
using WorkspacesClient.Binding.Windows;
using WorkSpacesClient.Binding.Windows.PCoIP;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter.MouseAdapter;
using WorkSpacesClient.Common.Services.Metrics;
using WorkSpacesClient.Common.UseCases.DesktopDeviceRedirectionUseCase;
using WorkSpacesClient.Windows.InSession.Keyboard;
using WorkSpacesClient.Windows.InSession.Mouse;
using WorkSpacesClient.Windows.WindowManager;

namespace WorkSpacesClient.Windows.InSession.Pcoip
{
    /// <summary>
    /// Contains all Windows PCoIP specific protocol implementation that will be released in-session as Windows specific.
    /// </summary>
    public partial class WindowsPcoipProtocolAdapter : IProtocolAdapter, IKeyboardEventProtocolAdapter, IMouseEventProtocolAdapter, IAVPlugin, IProtocolSettingsAdapter, ISetupProtocolAdapter,
        ITopologyUpdateProtocolAdapter, IKeyboardLockKeySyncAdapter, ISessionMetricsAdapter
    {
        /// <summary>
        /// The adapter serves as its own audio/video plugin, since the class implements IAVPlugin.
        /// </summary>
        public IAVPlugin AVPlugin => this;
        public string Name => "Pcoip";

        /// <summary>
        /// Write-only. Once set to true, PcoipClientConnectionStateCallback logs and drops every
        /// later state change.
        /// </summary>
        public bool ShuttingDown
        {
            set => _isShuttingDown = value;
        }

        /// <summary>
        /// Exposed through MaxNumberOfScreens as the screen limit for this protocol.
        /// </summary>
        private const int MaxTopologies = 4;
        public event EventHandler<ProtocolState> ProtocolStateChanged;
        public event EventHandler<int> RTTUpdated;
        /// <summary>
        /// Each native callback is stored in a delegate field before it is registered. This keeps
        /// the delegate reachable for as long as the adapter lives, which matters because native
        /// code holds only the function pointer.
        /// </summary>
        public WindowsPcoipProtocolAdapter(IWpfWindowManager windowManager, IDevice device, IUsbNotificator usbNotificator, IWSEClientPropertiesFactory wseClientPropertiesFactory)
        {
            metricHelper = new ProtocolMetricsCalculator();
            _usbDevices = new List<UsbDevice>();
            // -1 means the WSE core never accepted the client properties. While it stays -1,
            // TopologyCallback skips the WSE topology-changed notification.
            _lastWindowHandlesCount = -1;
            _windowManager = windowManager;
            _device = device;
            _usbNotificator = usbNotificator;

            connectionStateCallback = PcoipClientConnectionStateCallback;
            topologyCallback = TopologyCallback;
            displayBufferUpdate = DisplayBufferSetCallback;
            _cursorCallback = CursorCallback;
            _keyboardStateCallback = KeyboardStateCallback;
            _usbDeviceCallback = UsbDeviceCallback;
            _wseClientPropertiesFactory = wseClientPropertiesFactory;
        }

        /// <summary>
        /// Keys devices by the native handle string. PRESENT adds an unknown device or re-enables a
        /// known one, UNAUTHORIZED disables a known device or only logs an unknown one, and REMOVED
        /// drops a known device. Listeners are notified after every mapped, named notification,
        /// even when the list did not change.
        /// </summary>
        private void UsbDeviceCallback(IntPtr data, IntPtr user_arg)
        {
            if (!_isInitialized)
            {
                return;
            }
            PcoipUsbDevice usbDevice;
            try
            {
                usbDevice = PcoipUsbMapper.MapFrom(data);
            }
            catch (Exception e)
            {
                Log.Error($"Error occurred while trying to map USB device: {e.Message}");
                return;
            }

            // Nameless devices are rejected before any list change, so they are never listed and
            // trigger no notification.
            if (string.IsNullOrWhiteSpace(usbDevice.Name))
            {
                Log.Info($"Unknown device name for vid: 0x{usbDevice.VendorId:X} pid: 0x{usbDevice.ProductId:X} - skipping device");
                return;
            }

            // This string becomes the Id that EnableUsbDevice and DisableUsbDevice later turn back
            // into a native handle with uint.Parse.
            var id = usbDevice.handle.ToString();
            // The lookup runs over a snapshot copy of the list. The entries are shared objects, so
            // setting Disabled below changes the listed device itself.
            var device = GetUsbDevices().FirstOrDefault(c => c.Id == id);
            if (usbDevice.State == PcoipUsbDeviceState.PCOIP_USB_STATE_PRESENT)
            {
                if (device == null)
                {
                    // Device was not already in our list, so add it as available
                    lock (_usbDevices)
                    {
                        _usbDevices.Add(new UsbDevice(usbDevice.Name, id, false, usbDevice.IsHumanInteractableDevice));
                    }
                }
                else
                {
                    // The device was already in our list from a previous notification. It must have been disabled, so re-enable
                    device.Disabled = false;
                }
            }

            // if the device is unauthorized (not removed), but we don't know about it, just log a message and move on
            if (usbDevice.State == PcoipUsbDeviceState.PCOIP_USB_STATE_UNAUTHORIZED && device == null)
            {
                Log.Info($"Device: {usbDevice.Name} is unauthorized for redirection on the host. Skipping device.");
            }

            // a device we know of that the host no longer authorizes stays listed, disabled
            if (usbDevice.State == PcoipUsbDeviceState.PCOIP_USB_STATE_UNAUTHORIZED && device != null)
            {
                device.Disabled = true;
            }

            if (usbDevice.State == PcoipUsbDeviceState.PCOIP_USB_STATE_REMOVED)
            {
                if (device != null) // don't worry about devices that were unauthorized.
                {
                    // if a device is removed, remove it from our device list
                    lock (_usbDevices)
                    {
                        _usbDevices.Remove(device);
                    }
                }
            }

            _usbNotificator.NotifyChanges();
        }

        /// <summary>
        /// Forwards lock-key states only when the native structure marks them valid (locks_is_valid
        /// == 1) and a subscriber is set. DisconnectSession clears the subscriber.
        /// </summary>
        private void KeyboardStateCallback(IntPtr kbd_state, IntPtr user_arg)
        {
            if (!_isInitialized)
            {
                return;
            }
            var pcoipKeyboardState = PcoipKeyboardStateMapper.MapFrom(kbd_state);
            if (pcoipKeyboardState.locks_is_valid == 1 && _updateWorkspaceLockKeyStatesAction != null)
            {
                _updateWorkspaceLockKeyStatesAction(PcoipKeyboardStateMapper.MapFrom(pcoipKeyboardState));
            }
        }

        public void SetResource(PreparedResource preparedResource)
        {
            _resource = preparedResource;
        }

        public void SetMetricsTracker(IInSessionMetricTracker inSessionMetricTracker)
        {
            _inSessionMetricTracker = inSessionMetricTracker;
        }

        /// <summary>
        /// The order matters. Logging is set up first so the core's own startup is logged. All
        /// callbacks are registered before the connect call, and _isInitialized is set just before
        /// connecting. Any native event that arrives before that flag is set is dropped by the
        /// callback guards.
        /// </summary>
        public void Initialize()
        {
            SetupPcoipLogging();
            PcoipCoreWrapper.pcoip_client_init(new PcoipClientInitData { feature_flags = 0, vendorToken = vendorToken, vendorTokenSize = (uint)vendorToken.Length });

            // Create IWSEClientProperties to pass window handle to PCoIPCoreNative
            var clientProperties = _wseClientPropertiesFactory.CreateProperties(_windowManager.WindowHandles);
            // The handle count is recorded only when the WSE core accepts the properties. That
            // moves _lastWindowHandlesCount off -1 and enables later topology-changed
            // notifications.
            if (PcoipCoreWseWrapper.pcoip_wse_set_client_properties(clientProperties))
            {
                _lastWindowHandlesCount = GetCurrentWindowHandlesCount();
            }

            PcoipCoreWrapper.pcoip_client_connection_state_callback_register(connectionStateCallback, IntPtr.Zero);
            PcoipCoreWrapper.pcoip_client_display_topology_callback_register(topologyCallback, IntPtr.Zero);
            // Pins a fresh object and passes its handle as the keyboard callback's user argument.
            // DisconnectSession frees it.
            _keyboardGCHandle = GCHandle.Alloc(new object());
            PcoipCoreWrapper.pcoip_client_keyboard_state_callback_register(_keyboardStateCallback, (IntPtr)_keyboardGCHandle);
            PcoipCoreWrapper.pcoip_client_cursor_callback_register(_cursorCallback, IntPtr.Zero);
            PcoipCoreWrapper.pcoip_client_usb_device_callback_register(_usbDeviceCallback, IntPtr.Zero);

            // The connection target comes from the prepared resource set by SetResource. The port
            // is passed as a string.
            var clientTarget = new sPCOIP_CLIENT_TARGET
            {
                connect_tag = _resource.ConnectionTag,
                hostname = "testhostname.example",
                ip_addr = _resource.Ip,
                port = _resource.Port.ToString(),
                session_id = _resource.SessionId,
                sni = _resource.Sni
            };

            // No alternate targets are offered and the gateway ticket is marked invalid (valid =
            // 0).
            var altTargets = new sPCOIP_CLIENT_ALT_TARGETS
            {
                num_alt_targets = 0,
                valid = 0,
            };

            var gatewayTicket = new sPCOIP_CLIENT_GATEWAY_TICKET
            {
                valid = 0,
                create_time = "",
                expiry_time = "",
                data = ""
            };

            _isInitialized = true;
            PcoipCoreWrapper.pcoip_client_log_level_set(GetProtocolLogLevel());
            PcoipCoreWrapper.pcoip_client_connect(clientTarget, altTargets, gatewayTicket, 1);
            _inSessionMetricTracker.Start();
        }

        /// <summary>
        /// Maps the client's protocol log setting to a core event level. Warning and Information
        /// both map to INFORMATION, while None and any unlisted value map to ERROR.
        /// </summary>
        private static PCoIPEventLevel GetProtocolLogLevel()
        {
            switch (Log.GetProtocolLogLevel())
            {
                case ProtocolLogLevel.None:
                    return PCoIPEventLevel.PCOIP_EVENT_LEVEL_ERROR;
                case ProtocolLogLevel.Warning:
                case ProtocolLogLevel.Information:
                    return PCoIPEventLevel.PCOIP_EVENT_LEVEL_INFORMATION;
                case ProtocolLogLevel.Verbose:
                    return PCoIPEventLevel.PCOIP_EVENT_LEVEL_VERBOSE;
                case ProtocolLogLevel.Debug:
                    return PCoIPEventLevel.PCOIP_EVENT_LEVEL_DEBUG;
                default:
                    return PCoIPEventLevel.PCOIP_EVENT_LEVEL_ERROR;
            }
        }

        public void RequestTopology()
        {
            // This function makes a topology request regardless of whether the topology is changed from client or not.
            // This prevents us from going into a situation where the host grabbed the topology request before the client had fully initialized, and thus choose not to update its topology to the latest.
            if (!_isConnected)
            {
                return;
            }

            var topologies = _windowManager.GetProtocolTopologies();

            foreach (var topoValue in topologies)
            {
                Log.Debug($"Topology request {topoValue.ScreenArea}");
            }
            var allTopologies = TopologyCallbackMapper.MapTopologiesToPcoip(topologies);
            // With one topology the request is single-monitor; with two or more it is
            // multimonitor.
            var displayCount = (uint)topologies.Count;
            var requestMode = displayCount > 1 ? PCoIPClientDesktopMode.PCOIP_CLIENT_DESKTOP_MODE_MULTIMONITOR : PCoIPClientDesktopMode.PCOIP_CLIENT_DESKTOP_MODE_SINGLE_MONITOR;
            // The primary display is the first topology whose screen area starts at (0,0). For
            // example, areas at (-1920,0) and (0,0) give index 1 and multimonitor mode. If no area
            // starts at the origin, First throws InvalidOperationException.
            var primaryIndex = topologies.Select((topology, index) => new { topology, index }).First(e => e.topology.ScreenArea.X == 0 && e.topology.ScreenArea.Y == 0).index;

            PcoipCoreWrapper.pcoip_client_display_topology_request(displayCount, allTopologies, (uint)primaryIndex, requestMode);
        }

        /// <summary>
        /// Returns the list unchanged; this protocol needs no location adjustment.
        /// </summary>
        public List<Topology> AdjustScreenLocationsBasedOnProtocol(List<Topology> topologies)
        {
            return topologies;
        }

        /// <summary>
        /// Interlocked.Exchange makes the body run at most once, even across threads. If the
        /// adapter was never initialized, the flag is still set, so later calls do nothing.
        /// _isInitialized is cleared first so native callbacks arriving during teardown return
        /// early, and the GC handle is freed only after the native disconnect.
        /// </summary>
        public Task DisconnectSession()
        {
            if (Interlocked.Exchange(ref _isDisconnected, 1) == 0)
            {
                if (_isInitialized)
                {
                    _isInitialized = false;
                    _updateWorkspaceLockKeyStatesAction = null;
                    _inSessionMetricTracker.Stop();
                    PcoipCoreWrapper.pcoip_client_disconnect();
                    _keyboardGCHandle.Free();
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Sends the exit request and marks the app as logging off. This does not run the
        /// DisconnectSession teardown.
        /// </summary>
        public void ShutDown()
        {
            // Send logoff request and quit application
            PcoipCoreWrapper.pcoip_client_exit();
            _windowManager.UpdateAppState(WorkspaceAppState.Logoff, true);
        }

        /// <summary>
        /// Marks extended keys by adding 0x0100 to the scan code, so extended 0x48 is sent as
        /// 0x148.
        /// </summary>
        public void ScanCodeDown(uint scancode, bool isExtended)
        {
            if (isExtended)
            {
                scancode = scancode + 0x0100;
            }

            PcoipCoreWrapper.pcoip_client_keyboard_key_send(scancode, PcoipKeyboardEvent.PCOIP_KB_MAKE_EVENT);
        }

        /// <summary>
        /// Uses the same extended-key encoding as ScanCodeDown, so each key-down and key-up pair
        /// carries the same code.
        /// </summary>
        public void ScanCodeUp(uint scancode, bool isExtended)
        {
            if (isExtended)
            {
                scancode = scancode + 0x0100;
            }

            PcoipCoreWrapper.pcoip_client_keyboard_key_send(scancode,
                PcoipKeyboardEvent.PCOIP_KB_BREAK_EVENT);
        }

        /// <summary>
        /// Virtual key codes are only logged and never reach the session. Keyboard input must
        /// arrive as scan codes or Unicode characters.
        /// </summary>
        public void VirtualKeyCodeDown(int keycode)
        {
            Log.Info("A keycode Down was sent to PCoIP, which is not supported");
        }

        public void VirtualKeyCodeUp(int keycode)
        {
            Log.Info("A keycode Up was sent to PCoIP, which is not supported");
        }

        /// <summary>
        /// The character value itself is sent as the key code, tagged with a Unicode make or break
        /// event.
        /// </summary>
        public void UnicodeDown(char unicodeCharacter)
        {
            PcoipCoreWrapper.pcoip_client_keyboard_key_send(unicodeCharacter,
                PcoipKeyboardEvent.PCOIP_UNICODE_MAKE_EVENT);
        }

        public void UnicodeUp(char unicodeCharacter)
        {
            PcoipCoreWrapper.pcoip_client_keyboard_key_send(unicodeCharacter,
                PcoipKeyboardEvent.PCOIP_UNICODE_BREAK_EVENT);
        }

        /// <summary>
        /// Reports success without changing anything.
        /// </summary>
        public bool SetKeyboardLanguage(string language)
        {
            return true;
        }

        /// <summary>
        /// Converts a window-relative point to the absolute 0..0xFFFF range over the whole bounding
        /// rectangle. For a bounding rectangle at X=0 with width 1920, actualRight is 1919 and
        /// xMult is 65535/1919. A click at x=1919 therefore maps to exactly 65535, and any point
        /// past it is clamped to the same value.
        /// </summary>
        public void SendMouseEvent(int x, int y, Rectangle agentPerceivedRect, MouseButtonPressedState mouseButtonPressedState, MouseButtonChanged buttonChanged)
        {
            // Convert points and send mouse click. Only available on primary monitor.
            var actualTopologyRect = _windowManager.GetBoundingRectangle();

            var actualRight = actualTopologyRect.Right - 1;
            var actualBottom = actualTopologyRect.Bottom - 1;
            var actualWidth = actualTopologyRect.Width - 1; // to satisfy resolution max_x=65535
            var actualHeight = actualTopologyRect.Height - 1; // to satisfy resolution max_y=65535

            // agentPerceivedRect offsets the window-local coordinates into the same
            // virtual-desktop space as the bounding rectangle.
            var virtualX = agentPerceivedRect.X + x;
            var virtualY = agentPerceivedRect.Y + y;

            // Ensure cursor doesn't go off screen
            var clampedX = Math.Clamp(virtualX, actualTopologyRect.Left, actualRight);
            var clampedY = Math.Clamp(virtualY, actualTopologyRect.Top, actualBottom);

            var xMult = (double)0xFFFF / actualWidth;
            var yMult = (double)0xFFFF / actualHeight;

            var xToSendToPcoip = (int)((clampedX - actualTopologyRect.X) * xMult);
            var yToSendToPcoip = (int)((clampedY - actualTopologyRect.Y) * yMult);

            // Each pressed button adds its flag once, producing one combined button value for the
            // absolute mouse call.
            uint mouseEvent = 0;
            if (mouseButtonPressedState.LeftPressed)
            {
                mouseEvent += (uint)PcoipMouseButton.PCOIP_MOUSE_EVENT_BUTTON_LEFT;
            }

            if (mouseButtonPressedState.MiddlePressed)
            {
                mouseEvent += (uint)PcoipMouseButton.PCOIP_MOUSE_EVENT_BUTTON_MIDDLE;
            }

            if (mouseButtonPressedState.RightPressed)
            {
                mouseEvent += (uint)PcoipMouseButton.PCOIP_MOUSE_EVENT_BUTTON_RIGHT;
            }

            // The wheel delta is sent with its sign inverted.
            PcoipCoreWrapper.pcoip_client_mouse_send_absolute(xToSendToPcoip, yToSendToPcoip, -mouseButtonPressedState.MouseWheelChangedY, mouseEvent);
        }

        /// <summary>
        /// Pointer moves take the same conversion path as clicks, with the current button state.
        /// </summary>
        public void SendMouseMoveEvent(int x, int y, Rectangle agentPerceivedRect, MouseButtonPressedState mouseButtonPressedState)
        {
            SendMouseEvent(x, y, agentPerceivedRect, mouseButtonPressedState, MouseButtonChanged.None);
        }

        /// <summary>
        /// CONNECTED sets _isConnected and requests the topology on the main thread. DISCONNECTED
        /// closes the session and emits a disconnect metric on the main thread. TIMEOUT and FAILED
        /// clear _isConnected and start one reconnect. Any other state ends an active reconnect.
        /// </summary>
        public void PcoipClientConnectionStateCallback(PCoIPClientConnectState state, ePCOIP_DISCONNECT_CAUSE cause,
            PCoIPAuth authState, IntPtr user_arg)
        {
            if (_isShuttingDown)
            {
                Log.Debug(
                    $"PcoipClientConnectionCallback early return due to shuttingdown Connection Changed to {state} with {cause}");
                return;
            }

            Log.Debug($"PcoipClientConnectionCallback Connection Changed to {state} with {cause}");
            if (state == PCoIPClientConnectState.PCOIP_CLIENT_CONNECTED)
            {
                _isConnected = true;
                _windowManager.ExecuteOnMainThread(RequestTopology);
            }
            else if (state == PCoIPClientConnectState.PCOIP_CLIENT_DISCONNECTED)
            {
                _isConnected = false;
                _windowManager.ExecuteOnMainThread(() =>
                {
                    _windowManager.CloseInSession(cause.ToDisconnectReson(), cause.ToString());
                    Metric.EmitDisconnectMetric((int) cause, "2.1", Protocols.PCoIP);
                });
            }
            else if (state == PCoIPClientConnectState.PCOIP_CLIENT_CONNECTION_TIMEOUT)
            {
                _isConnected = false;
            }
            else if (state == PCoIPClientConnectState.PCOIP_CLIENT_FAILED)
            {
                _isConnected = false;
            }

            if (state == PCoIPClientConnectState.PCOIP_CLIENT_CONNECTION_TIMEOUT || state == PCoIPClientConnectState.PCOIP_CLIENT_FAILED)
            {
                // _isReconnecting ensures BeginReconnectSession runs once per outage, however many
                // timeout or failure events follow.
                if (!_isReconnecting)
                {
                    _isReconnecting = true;
                    _windowManager.ExecuteOnMainThread(() =>
                    {
                        _windowManager.BeginReconnectSession();
                    });
                }
            }
            else if (state != PCoIPClientConnectState.PCOIP_CLIENT_CONNECTION_TIMEOUT && state != PCoIPClientConnectState.PCOIP_CLIENT_FAILED)
            {
                // The first state other than timeout or failure after an outage calls
                // EndReconnectSession, which pairs with the earlier BeginReconnectSession.
                if (_isReconnecting)
                {
                    _isReconnecting = false;
                    _windowManager.ExecuteOnMainThread(() =>
                    {
                        _windowManager.EndReconnectSession();
                    });
                }
            }
        }

        /// <summary>
        /// Copies the native topology array into managed objects and stores them for metrics. It
        /// then notifies WSE of window changes and, on the main thread, rebinds one display buffer
        /// per window.
        /// </summary>
        private void TopologyCallback(uint numDisplays, IntPtr topologyPointer, IntPtr userArg)
        {
            if (!_isInitialized)
            {
                return;
            }

            Log.Debug($"TopologyCallback Called [{DateTime.Now}]");

            // Copy memory
            var topologies = TopologyCallbackMapper.MapPointerToTopologies(numDisplays, topologyPointer);
            metricHelper.LatestTopology = topologies;
            // Get the current window handles count. On pcoip wse, topolgy is notified some time later after the window handle info is notified
            // Therefore calling pcoip_wse_client_topology_changed here.
            if (_lastWindowHandlesCount != -1)
            {
                var curWindowHandlesCount = GetCurrentWindowHandlesCount();
                // Notifies only when windows exist and the count differs from the last one
                // accepted. The stored count changes only if the core accepts, so a rejected
                // notification is retried on the next topology callback.
                if (curWindowHandlesCount > 0 && curWindowHandlesCount != _lastWindowHandlesCount &&
                PcoipCoreWseWrapper.pcoip_wse_client_topology_changed(_wseClientPropertiesFactory.CreateUIProperties(_windowManager.WindowHandles)))
                {
                    _lastWindowHandlesCount = curWindowHandlesCount;
                }
            }

            _windowManager.ExecuteOnMainThread(() =>
            {
                _windowManager.RealignWindowOrderBasedOnRetrievedTopologies(topologies);
                // Stops at the smaller of the window count and the topology count. With 3 windows
                // and 2 topologies, only displays 0 and 1 are rebound.
                for (var i = 0; i < _windowManager.GetInsessionWindowCount() && i < topologies.Count; i++)
                {
                    // The display's old buffer is cleared before the window's image is reset and a
                    // new buffer handle is fetched for it.
                    PcoipCoreWrapper.pcoip_client_display_buffer_clear(i);

                    var retrievedTopology = topologies[i];

                    _windowManager.UpdateWindowViewSize(i, retrievedTopology.ScreenArea);
                    _windowManager.SetAgentPerceivedWindowDimension(i, retrievedTopology.ScreenArea);

                    _windowManager.ResetImageSource(i); // need to update the image with the topology size.

                    var imageHandle = _windowManager.GetImageBuffer(i);
                    // Binds the fresh image buffer with the topology's size and rotation.
                    // displayBufferUpdate, the stored delegate, is then called for each changed
                    // region.
                    PcoipCoreWrapper.pcoip_client_display_buffer_set(i, imageHandle,
                        retrievedTopology.ScreenArea.Width, retrievedTopology.ScreenArea.Height,
                        TopologyCallbackMapper.MapRotationToPcoipRotation(retrievedTopology.Rotation),
                        displayBufferUpdate, IntPtr.Zero);
                }
            });
        }

        /// <summary>
        /// Exceptions are logged at debug level so a malformed cursor update never escapes back
        /// into the native caller. Position updates are only logged.
        /// </summary>
        private void CursorCallback(PCoIPClientCursorUpdate updateEvent, IntPtr data, IntPtr userArg)
        {
            if (!_isInitialized)
            {
                return;
            }

            try
            {
                if (updateEvent == PCoIPClientCursorUpdate.PCOIP_CLIENT_CURSOR_SHAPE_UPDATE)
                {
                    var cursorShape = PCoIPCursorCallbackMapper.MapPointerToShapeData(data);
                    CreateCursor(cursorShape);
                }
                else if (updateEvent == PCoIPClientCursorUpdate.PCOIP_CLIENT_CURSOR_VISIBILITY_UPDATE)
                {
                    var isCursorVisible = PCoIPCursorCallbackMapper.MapPointerToVisibility(data);
                    Log.Verbose($"Mouse Cursor Visibility = {isCursorVisible}");
                    // Shows nothing yet; the following shape update supplies the cursor image.
                    if (isCursorVisible)
                    {
                        // The cursor just became visible, wait for the shape event to set the cursor to the correct shape
                        return;
                    }

                    _windowManager.UpdateCursor(null); // cannot be a blank cursor -> will be a blank icon
                }
                else if (updateEvent == PCoIPClientCursorUpdate.PCOIP_CLIENT_CURSOR_POS_UPDATE)
                {
                    var cursorLocation = PCoIPCursorCallbackMapper.MapPointerToCursorLocation(data);
                    Log.Verbose("Cursor: location X:{0} Y:{1}", cursorLocation.X, cursorLocation.Y);
                }
            }
            catch (Exception e)
            {
                Log.Debug($"Exception caught while creating / updating cursor: {e}");
            }
        }

        /// <summary>
        /// Color shapes and 32-bit monochrome shapes become image cursors. 1-bit monochrome data is
        /// split into AND and XOR halves for a masked cursor. Any other AND depth, or invalid shape
        /// data, falls back to the arrow cursor.
        /// </summary>
        private void CreateCursor(ShapeData cursorShape)
        {
            System.Windows.Forms.Cursor createdCursor = null;

            cursorShape.LogCursorSummary();

            if (cursorShape.IsValid())
            {
                if (cursorShape.ShapeDataType == ShapeDataType.KPointerCallbackInvokedShapeTypeColor)
                {
                    createdCursor = CursorManager.CreateImageCursor(cursorShape);
                }
                else if (cursorShape.ShapeDataType == ShapeDataType.KPointerCallbackInvokedShapeTypeMonochrome)
                {
                    if (cursorShape.AndDepth == 1)
                    {
                        cursorShape.LogCursor();
                        var maskedCursor = new MaskedShapeData(cursorShape);
                        // Monochrome data is represented as AND mask 
                        // followed by an XOR mask, each padded separately.
                        maskedCursor.AndData = maskedCursor.Data.Take(maskedCursor.Data.Length / 2).ToArray();
                        maskedCursor.XorData = maskedCursor.Data.Skip(maskedCursor.Data.Length / 2).ToArray();
                        maskedCursor.ApplyEdgeBuffer = true;

                        createdCursor = CursorManager.CreateMaskedCursor(maskedCursor);
                    }
                    else if (cursorShape.AndDepth == 32)
                    {
                        createdCursor = CursorManager.CreateImageCursor(cursorShape);
                    }
                    else
                    {
                        Log.Verbose(
                            "Invalid Cursor Data Received (and case not caught as expected). Defaulting to Arrow Cursor");
                        createdCursor = System.Windows.Forms.Cursors.Arrow;
                    }
                }
            }
            else
            {
                Log.Verbose("Invalid Cursor Data Received. Defaulting to Arrow Cursor");
                cursorShape.LogCursor();
                createdCursor = System.Windows.Forms.Cursors.Arrow;
            }

            _windowManager.UpdateCursor(createdCursor);
        }

        /// <summary>
        /// On the first frame after initialization, this emits the streaming-success metric once
        /// and tells the window manager that streaming began. Every frame is counted for FPS, and
        /// only the changed rectangle of that display is refreshed.
        /// </summary>
        private void DisplayBufferSetCallback(int display_id, int x, int y, int w,
            int h, IntPtr user_arg)
        {
            if (!_isInitialized)
            {
                return;
            }

            if (!_streamingSuccess)
            {
                Log.Info("PCoIP Workspace StreamingSuccess");
                Metric.Emit(Operation.CITRIX_STREAMING_WORKSPACE, MetricResult.Success);
                _streamingSuccess = true;
                _windowManager.OnStreamingStarted();
            }

            metricHelper.NewFrameRefresh(display_id);
            _windowManager.RefreshScreen(display_id, new Rectangle(x, y, w, h));
        }

        /// <summary>
        /// The log file name is the protocol name plus a UTC timestamp down to the second. The path
        /// concatenates AppDataFolder directly with "logs", so that folder must end with a
        /// separator. Any failure is logged and does not stop Initialize.
        /// </summary>
        private void SetupPcoipLogging()
        {
            try
            {
                var logFileName = $"{Protocols.PCoIP}_{DateTime.UtcNow:yyyy_MM_dd_HH_mm_ss}";
                var logPath = $"{_device.AppDataFolder}logs{Path.DirectorySeparatorChar}pcoip";
                PcoipCoreWrapper.pcoip_client_log_init(logFileName, logPath, GetProtocolLogLevel());

                Log.Info($"PCoIP Log File Name: {logFileName}");
                Log.Info($"PCoIP Log File Location: {logPath}{Path.DirectorySeparatorChar}{logFileName}.log");
            }
            catch (Exception ex)
            {
                Log.Error($"Unable to create folder for pcoip logging", ex);
            }
        }

        public int MaxNumberOfScreens => MaxTopologies;
        /// <summary>
        /// This protocol reports an empty connection type.
        /// </summary>
        string IProtocolSettingsAdapter.ConnectionType => "";
        public bool SafeTerminateAfterExit => true;

        /// <summary>
        /// Compares each of the four lock keys and toggles the ones whose state differs. If either
        /// state set is null, it logs and sends nothing.
        /// </summary>
        public void SyncLockKeys(LockKeyStates newLockKeyStates, LockKeyStates existingLockKeyStates)
        {
            if (newLockKeyStates == null || existingLockKeyStates == null)
            {
                Log.Error(
                    $"Resyncing lock keys was failed on existsing and new keys");
                return;
            }

            SyncLockKey(LockKey.CapsLock, newLockKeyStates.CapsLock, existingLockKeyStates.CapsLock);
            SyncLockKey(LockKey.NumLock, newLockKeyStates.NumLock, existingLockKeyStates.NumLock);
            SyncLockKey(LockKey.ScrollLock, newLockKeyStates.ScrollLock, existingLockKeyStates.ScrollLock);
            SyncLockKey(LockKey.Kana, newLockKeyStates.Kana, existingLockKeyStates.Kana);
        }

        public void SetKeyboardStateUpdatedCallback(Action<LockKeyStates> action)
        {
            _updateWorkspaceLockKeyStatesAction = action;
        }

        /// <summary>
        /// Toggles a lock key by sending a full press and release. For example, with Caps Lock on
        /// the client but off in the session, one Caps Lock down/up pair is sent. Keys outside the
        /// four handled cases log a warning and send nothing.
        /// </summary>
        private void SyncLockKey(LockKey lockKey, bool toState, bool fromState)
        {
            if (fromState == toState)
            {
                return;
            }
            Log.Debug($"Sync LockKey {lockKey.ToString()} From {fromState} --> {toState}");
            Key key;
            switch (lockKey)
            {
                case LockKey.CapsLock:
                    key = Key.CapsLock;
                    break;
                case LockKey.NumLock:
                    key = Key.NumLock;
                    break;
                case LockKey.ScrollLock:
                    key = Key.Scroll;
                    break;
                case LockKey.Kana:
                    key = Key.KanaMode;
                    break;
                default:
                    Log.Warning($"Entered PCoIP SyncLockKey without a valid lock key");
                    return;
            }

            var keyScanCode = KeyboardMap.MapKeyToScanCode(key);
            var isExtended = KeyboardMap.IsExtended(key);
            ScanCodeDown(keyScanCode, isExtended);
            ScanCodeUp(keyScanCode, isExtended);
        }
        /// <summary>
        /// True means the stat query succeeded. latency then holds the stat's raw value, not an
        /// elapsed time.
        /// </summary>
        public bool IsSsigCompleted(out long latency)
        {
            return RetrievePcoipMetric(PCoIPClientStatU32DataEnum.PCOIP_ClientStatU32_SSIG_Completed, out latency);
        }

        public bool IsStreaming(out long latency)
        {
            return RetrievePcoipMetric(PCoIPClientStatU32DataEnum.PCOIP_ClientStatU32_Streaming_Successful, out latency);
        }

        /// <summary>
        /// Returns 0 when the RTT stat cannot be read, so a 0 result cannot be told apart from a
        /// real 0 ms.
        /// </summary>
        public long RoundTripTimeLatency()
        {
            return RetrievePcoipMetric(PCoIPClientStatU32DataEnum.PCOIP_ClientStatU32_RTT_Ms, out var latency)
                ? latency
                : 0L;
        }

        long ISessionMetricsAdapter.GetToplogySize()
        {
            return metricHelper.TopologiesSize;
        }

        long ISessionMetricsAdapter.GetFPS()
        {
            return metricHelper.CalculateFPS();
        }

        /// <summary>
        /// Allocates a native unsigned int, lets the core fill it, and reads it with Marshal only
        /// when the call returns nonzero. The native int is freed after the call whether or not the
        /// query succeeded.
        /// </summary>
        private bool RetrievePcoipMetric(PCoIPClientStatU32DataEnum operation, out long latency)
        {
            latency = 0;
            var metricPointer = PcoipCoreWrapper.new_unsigned_intp();
            var result = PcoipCoreWrapper.pcoip_client_session_stats_get(operation, metricPointer) != 0;

            if (result)
            {
                latency = Marshal.PtrToStructure<uint>((IntPtr)SWIGTYPE_p_unsigned_int.getCPtr(metricPointer));
            }

            PcoipCoreWrapper.delete_unsigned_intp(metricPointer);
            return result;
        }

        /// <summary>
        /// Detaches the native display buffer for one window index, matching the per-index binding
        /// in TopologyCallback.
        /// </summary>
        public void CleanupResourcesForWindow(int index)
        {
            PcoipCoreWrapper.pcoip_client_display_buffer_clear(index);
        }

        /// <summary>
        /// Returns null; this adapter exposes no auto-reconnect state.
        /// </summary>
        public AutoReconnectState GetAutoReconnectState()
        {   
            return null;
        }

        /// <summary>
        /// Audio device selection is not supported and always throws.
        /// </summary>
        public bool SetAudioDevice(string deviceName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Accepts any device name and does nothing.
        /// </summary>
        public bool SetVideoDevice(string deviceName)
        {
            return true;
        }

        public IEnumerable<string> GetAudioDevices()
        {
            throw new NotSupportedException();
        }

        public async Task<IEnumerable<PluginDevice>> GetVideoDevices()
        {
            return Enumerable.Empty<PluginDevice>();
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while the USB callback
        /// edits the list.
        /// </summary>
        public IEnumerable<UsbDevice> GetUsbDevices()
        {
            lock (_usbDevices)
            {
                return _usbDevices.ToList();
            }
        }

        /// <summary>
        /// Claims only listed devices that are not already redirected. The core returns 0 on
        /// success, and Redirected is set only then. The Id is parsed back into the native handle.
        /// </summary>
        public bool EnableUsbDevice(string id)
        {
            var device = GetUsbDevices().FirstOrDefault(c => c.Id == id);
            if (device == null || device.Redirected)
            {
                return false;
            }
            Log.Info($"USB : claiming device {id}");
            var result = PcoipCoreWrapper.pcoip_client_usb_device_claim(uint.Parse(id)) == 0;
            if (result)
            {
                Log.Info($"USB : device claimed {id}");
                device.Redirected = true;
            }
            return result;
        }

        /// <summary>
        /// Mirrors EnableUsbDevice: only redirected devices are released, and Redirected is cleared
        /// only when the core returns 0.
        /// </summary>
        public bool DisableUsbDevice(string id)
        {
            var device = GetUsbDevices().FirstOrDefault(c => c.Id == id);
            if (device == null || !device.Redirected)
            {
                return false;
            }
            Log.Info($"USB : releasing device {id}");
            var result = PcoipCoreWrapper.pcoip_client_usb_device_release(uint.Parse(id)) == 0;
            if (result)
            {
                Log.Info($"USB : device released {id}");
                device.Redirected = false;
            }
            return result;
        }

        /// <summary>
        /// Queries the core once and caches the answer for the adapter's lifetime. A result below 1
        /// means installing is possible, and installing later does not refresh the cached value.
        /// </summary>
        public bool CanInstallUsbDriver()
        {
            if (!_canInstallUsbDriver.HasValue)
            {
                _canInstallUsbDriver = PcoipCoreWrapper.pcoip_client_usb_is_available() < 1;
            }

            return _canInstallUsbDriver.Value;
        }

        /// <summary>
        /// Starts PowerShell elevated (runas with shell execute) on the install script in the
        /// pcoipusb folder beside the entry assembly. It blocks until the script exits and returns
        /// true only for exit code 0. Although it returns a Task, all the work happens
        /// synchronously.
        /// </summary>
        public Task<bool> InstallUsbDriver()
        {
            Log.Info("Installing PCoIP USB drivers");

            var pcoipUsbDriverInstallerProcessPath = Path.Combine(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "pcoipusb"), "install-pcoip-usb-driver.ps1");
            var powerShellPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "WindowsPowerShell", "v1.0", "powershell.exe");
            int exitCode;
            using (Process process = new Process())
            {
                process.StartInfo.FileName = powerShellPath;
                // Single quotes in the path are doubled so it stays one PowerShell single-quoted
                // string for the call operator.
                process.StartInfo.Arguments = $"& '{pcoipUsbDriverInstallerProcessPath.Replace("'", "''")}'";
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.Verb = "runas";
                process.Start();
                process.WaitForExit();
                exitCode = process.ExitCode;
            }

            Log.Info("Installing PCoIP USB drivers completed");
            return Task.FromResult(exitCode == 0);
        }

        /// <summary>
        /// A null handle array counts as 0. TopologyCallback treats 0 as "no windows" and sends no
        /// notification.
        /// </summary>
        private int GetCurrentWindowHandlesCount()
        {
            if (_windowManager.WindowHandles == null)
            {
                return 0;
            }

            return _windowManager.WindowHandles.Length;
        }
    }
}
