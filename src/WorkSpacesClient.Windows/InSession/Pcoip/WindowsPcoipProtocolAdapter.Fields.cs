/*
 * Holds the adapter's shared state: injected services, native callback delegates, the prepared
 * resource and the connection flags its methods read and set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using InSession.WSE;
using WorkSpacesClient.Binding.Windows.PCoIP;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;
using WorkSpacesClient.Windows.WindowManager;

namespace WorkSpacesClient.Windows.InSession.Pcoip
{
    public partial class WindowsPcoipProtocolAdapter
    {
        // The PCoIP client core is given no vendor licence token here.
        private readonly string vendorToken = string.Empty;

        private readonly IWpfWindowManager _windowManager;
        private readonly IDevice _device;
        private readonly IUsbNotificator _usbNotificator;
        private readonly IWSEClientPropertiesFactory _wseClientPropertiesFactory;
        private readonly ProtocolMetricsCalculator metricHelper;
        /// <summary>
        /// Readonly fixes only the reference: the list stays mutable, and List&lt;T&gt; gives no
        /// safety for writes from several threads at once.
        /// </summary>
        private readonly List<UsbDevice> _usbDevices;
        /// <summary>
        /// GCHandle is a struct the garbage collector never releases: a handle allocated into this
        /// field lasts until Free is called on it.
        /// </summary>
        private GCHandle _keyboardGCHandle;

        // Kept in fields so the garbage collector does not free delegates the native core still calls.
        private readonly CsCallback_pcoip_client_connection_state connectionStateCallback;
        private readonly CsCallback_pcoip_client_display_topology topologyCallback;
        private readonly CsCallback_pcoip_client_display_buffer_set displayBufferUpdate;
        private readonly CsCallback_pcoip_client_cursor _cursorCallback;
        private readonly CsCallback_pcoip_client_keyboard_state _keyboardStateCallback;
        private readonly CsCallback_pcoip_client_usb_device _usbDeviceCallback;

        private PreparedResource _resource;
        private IInSessionMetricTracker _inSessionMetricTracker;
        private Action<LockKeyStates> _updateWorkspaceLockKeyStatesAction;
        private int _lastWindowHandlesCount;
        private int _isDisconnected;
        private bool? _canInstallUsbDriver;
        /// <summary>
        /// Volatile makes each read see the latest write from any thread, but a check followed by a
        /// set on these flags is still not atomic.
        /// </summary>
        private volatile bool _isInitialized;
        private volatile bool _isConnected;
        private volatile bool _isReconnecting;
        private volatile bool _isShuttingDown;
        private volatile bool _streamingSuccess;
    }
}
