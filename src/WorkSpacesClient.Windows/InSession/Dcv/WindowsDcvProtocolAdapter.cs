/*
 * Drives a remote streaming session through the DCV library and exposes it through the client's
 * protocol adapter interfaces. Initialize turns BrokerResource into a DcvConfiguration, optionally
 * probes extended endpoints, and hands off to DCVConnect. DCVConnect connects through the extended
 * or legacy path and, on success, wires shortcuts, idle warnings, audio/video and layout handlers
 * before asking for a monitor layout. Layout and streaming-status changes from the connection then
 * resize the in-session windows and move State between Running, WaitingForNewLayout and Streaming,
 * each change raising ProtocolStateChanged. A disconnect either restarts the connect chain after a
 * watchdog timeout or closes the in-session view and emits a disconnect metric. BrokerResource and
 * MetricTracker have to be assigned before Initialize, and _currentConnection,
 * _connectionConfiguration and _wsTokenProvider are shared by all of these paths.
 */
using DcvWpf;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using Photon.DataChannel.Messages;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WAdapter;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter.KeyboardAdapter;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter.MouseAdapter;
using WorkSpacesClient.Common.Services;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.Services.Metrics;
using WorkSpacesClient.Common.UseCases.CommonGateways;
using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;
using WorkSpacesClient.Common.UseCases.CommonGateways.Tracker;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction;
using WorkSpacesClient.Common.UseCases.MenuUseCase;
using WorkSpacesClient.Common.UseCases.MenuUseCase.MenuActions;
using WorkSpacesClient.Common.UseCases.SettingUseCase;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;
using WorkSpacesClient.Windows.InSession.DataChannel;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.Windows.UseCases;
using WorkSpacesClient.Windows.UseCases.FileTransferUseCase;
using WorkSpacesClient.Windows.UseCases.IdleDisconnectTimeout;
using WorkSpacesClient.Windows.Utils;
using WorkSpacesClient.Windows.WindowManager;
using Log = WorkSpacesClient.Common.Infrastructure.Diagnostics.Log;
using Monitor = DcvWpf.Monitor;
using Proxy = DcvWpf.Proxy;


namespace WorkSpacesClient.Windows.InSession.Dcv
{
    /// <summary>
    /// The static _self points at the most recently constructed instance so the static DCV log
    /// handler can reach it. The mouse, keyboard and lock-key adapter members do nothing. Input
    /// sent from this class goes through _currentConnection.Input, as shortcut registrations and
    /// Ctrl+Alt+Del.
    /// </summary>
    public class WindowsDcvProtocolAdapter : IProtocolAdapter, IKeyboardEventProtocolAdapter, IMouseEventProtocolAdapter, IProtocolSettingsAdapter, ISetupProtocolAdapter,
        ITopologyUpdateProtocolAdapter, IKeyboardLockKeySyncAdapter, ISessionMetricsAdapter
    {
        /// <summary>
        /// Pause between reconnect attempts in DCVConnect. It is also the divisor that turns a
        /// server reconnect timeout in seconds into an attempt count in ApplyReconnectInfo.
        /// </summary>
        private const int AutoReconnectDelayMs = 5000;
        /// <summary>
        /// ConnectionLayoutChanged asks for a new layout at most this many times in a row when the
        /// remote monitor count differs from the local window count. After that it closes the
        /// session with TopologyMismatch.
        /// </summary>
        private const int MaxTopologyRequestRetry = 5;
        /// <summary>
        /// File name looked up next to the executing assembly. A WorkSpace resource gets the data
        /// channel only when this file exists and loads.
        /// </summary>
        private const string PhotonDataChannelDLL = "PhotonDataChannelMessages.dll";

        /// <summary>
        /// Process-wide guard so the DCV library is initialized once by the first constructor and
        /// deinitialized once by ShutDown, however many adapters are created.
        /// </summary>
        private static bool _hasSingletonesInitialized = false;

        /// <summary>
        /// Counts reconnect attempts that failed in a row with a transport error. DCVConnect
        /// compares it with AutoReconnectLimit, and it is reset to zero after any successful
        /// connection.
        /// </summary>
        private int unsuccessfulConsecutiveConnections = 0;
        /// <summary>
        /// Maximum number of failed reconnect attempts; the default of 240 attempts at 5000 ms
        /// apart allows about 20 minutes of retrying. ApplyReconnectInfo replaces it from server
        /// data, and a value of 0 turns auto reconnect off in TriggerAutoReconnect.
        /// </summary>
        private int AutoReconnectLimit = 240;

        /// <summary>
        /// Broker data describing hosts, ports, tokens, transport and rendering preferences. Nearly
        /// every connect path reads it, so it must be set before Initialize, which returns early
        /// when it is null.
        /// </summary>
        internal PreparedDcvResource BrokerResource { private get; set; }
        private readonly IWpfWindowManager _windowManager;

        /// <summary>
        /// Started on each successful connection and stopped on each disconnect. It must be set
        /// before the first connection, because both calls dereference it.
        /// </summary>
        internal IInSessionMetricTracker MetricTracker { private get; set; }

        private readonly IToggleFullScreenMenuAction _fullscreenToggler;
        private readonly IToggleFullScreenOnSelectedMonitorsMenuAction _fullscreenOnSelectedMonitorsToggler;

        private readonly IDisconnectWorkspaceMenuAction _disconnectionTrigger;
        private readonly IFocusEscapeSessionMenuAction _focusEscapeTrigger;
        private readonly IMinimizedClientMenuAction _minimizeClientTrigger;
        private bool _shuttingDown = false;

        /// <summary>
        /// Recreated by SetupHandles for every connection. The previous instance is read first, so
        /// an attached webcam carries over to the new connection.
        /// </summary>
        private DcvAVPlugin _avPlugin;

        /// <summary>
        /// Live connection from the last successful ConnectAsync. It is null before the first
        /// connection and after a final disconnect, which is why many members check it for null.
        /// </summary>
        private IDcvConnection _currentConnection;

        /// <summary>
        /// Configuration reused across attempts. GetDcvConfiguration builds it once, and it is then
        /// changed in place for endpoint fallback, transport fallback and reconnects.
        /// </summary>
        private DcvConfiguration _connectionConfiguration;
        /// <summary>
        /// Created by Initialize and passed to every ConnectAsync. Cancelling it in
        /// DisconnectSession stops pending connects and cuts short the wait between reconnect
        /// attempts.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Set by the first Started streaming status so the one-time success work runs once per
        /// Initialize.
        /// </summary>
        private bool _streamingStarted = false;
        /// <summary>
        /// Consecutive mismatched layouts seen by ConnectionLayoutChanged; reset after a matching
        /// layout or after giving up.
        /// </summary>
        private int requestTopologyRetryCount = 0;
        /// <summary>
        /// Once ConnectionLayoutChanged sets it, both failure reporting paths report
        /// TopologyMismatch instead of the library's reason; Initialize clears it.
        /// </summary>
        private bool _failedTopologyMap = false;
        private readonly DialogService _dialogService;
        /// <summary>
        /// Set from the DCV log stream in PrintLog and only ever changes from false to true. Once
        /// true, layout changes and TriggerReparenting ask the window manager to reparent windows.
        /// </summary>
        static internal bool TeamsOptimizationEnabled { get; private set; }
        /// <summary>
        /// Process-wide data channel instance fetched by AddDataChannelToConnectionConfiguration.
        /// It is kept so RefreshDataChannelInConnectionConfiguration can remove its component by
        /// reference.
        /// </summary>
        private WorkSpacesWindowsDataChannel workSpacesDataChannel = null;
        /// <summary>
        /// Created on first use by GetNotificationManager and then reused.
        /// </summary>
        private NotificationManager _notificationManager;
        /// <summary>
        /// Holds the current file storage handler so it can be unsubscribed before a new one is
        /// attached each time streaming starts.
        /// </summary>
        private PropertyChangedEventHandler _fileStoragePropertyChanged;
        /// <summary>
        /// Latest constructed adapter, used by the static PrintLog to trigger reparenting. It is
        /// cleared when a disconnect does not lead to a reconnect.
        /// </summary>
        private static WindowsDcvProtocolAdapter _self;

        public event EventHandler<ProtocolState> ProtocolStateChanged;

        private ProtocolState _state;

        /// <summary>
        /// Supplies the auth token to the connection as a custom component. It is replaced with a
        /// fresh instance before new connect attempts, and ApplyReconnectInfo may overwrite its
        /// AuthenticationToken with a server reconnect token.
        /// </summary>
        private WAdapter.TokenProvider _wsTokenProvider = null;
        /// <summary>
        /// Created for each successful connection from the live connection and configuration. It is
        /// disposed before being replaced and on a final disconnect.
        /// </summary>
        private WAdapter.TokenRefresher _gwTokenRefresher = null;

        /// <summary>
        /// The setter raises ProtocolStateChanged only on an actual change, so assigning the same
        /// state twice notifies once.
        /// </summary>
        private ProtocolState State
        {
            get => _state;
            set
            {
                if (_state == value)
                {
                    return;
                }

                _state = value;

                ProtocolStateChanged?.Invoke(this, _state);
            }
        }

        /// <summary>
        /// Raised with the connection latency after each successful connection and on each
        /// RoundTripTimeLatency poll.
        /// </summary>
        public event EventHandler<int> RTTUpdated;

        public WindowsDcvProtocolAdapter(IWpfWindowManager windowManager,
            IToggleFullScreenMenuAction fullscreenToggler,
            IToggleFullScreenOnSelectedMonitorsMenuAction fullscreenOnSelectedMonitorsToggler,
            IDisconnectWorkspaceMenuAction disconnectTrigger,
            IFocusEscapeSessionMenuAction focusEscapeTrigger,
            IMinimizedClientMenuAction minimizedClientTrigger,
            ISettingsInteractor settingsInteractor,
            DialogService dialogService,
            ISessionManager sessionManager)
        {
            _windowManager = windowManager;
            _fullscreenToggler = fullscreenToggler;
            _fullscreenOnSelectedMonitorsToggler = fullscreenOnSelectedMonitorsToggler;
            _disconnectionTrigger = disconnectTrigger;
            _focusEscapeTrigger = focusEscapeTrigger;
            _minimizeClientTrigger = minimizedClientTrigger;
            _settingsInteractor = settingsInteractor;
            _dialogService = dialogService;
            _sessionManager = sessionManager;

            // The log handler is assigned before Initialize so the library's startup messages
            // already go through PrintLog. The log directory is a WSP folder under the client's
            // logs folder in local application data.
            if (!_hasSingletonesInitialized)
            {
                DcvWpf.Dcv.LogHandler = PrintLog;
                DcvWpf.Dcv.Initialize();
                _hasSingletonesInitialized = true;
                DcvWpf.Dcv.LogDirectory = Path.Combine(
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "Amazon Web Services", "Amazon WorkSpaces", "logs"),
                    "WSP");
            }

            // Every new instance replaces _self, so log-driven reparenting targets the newest
            // adapter.
            _self= this;
        }

        /// <summary>
        /// Static log callback for the DCV library. It prefixes the domain, appends the exception
        /// message and stack trace, and forwards the result to the client log at a mapped level.
        /// While TeamsOptimizationEnabled is still false, an Info message about a connected virtual
        /// channel sets the flag when it contains the channel identifier checked below. If that
        /// sets the flag, the current adapter's windows are reparented.
        /// </summary>
        internal static void PrintLog(DateTime time, LogLevel level, string domain, Exception exception, string message,
            params object[] parameters)
        {
            if (!string.IsNullOrEmpty(domain))
            {
                message = domain + " - " + message;
            }

            if (exception != null)
            {
                message = $"{message} {exception.Message}: {exception.StackTrace}";
            }

            // The domain test uses the raw domain argument rather than the prefixed message, so it
            // still matches after the prefix was added above.
            if (!TeamsOptimizationEnabled && level == LogLevel.Info && domain == "DCV:extensions-extension" &&
                message.Contains("Virtual channel") && message.Contains("connected"))
            {
                WindowsDcvProtocolAdapter.TeamsOptimizationEnabled = message.Contains("com.amazon.dcv.teams-optimization:com.microsoft");
                if (TeamsOptimizationEnabled)
                {
                    Log.Info("Teams optimization detected, enable reparenting");
                    _self?.TriggerReparenting();
                }
            }

            Log.DcvLog(time, GetProtocolLogLevel(level), message, parameters);
        }

        /// <summary>
        /// Maps DCV log levels to the client's levels one to one; any level not listed falls back
        /// to Debug.
        /// </summary>
        private static ProtocolLogLevel GetProtocolLogLevel(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Info:
                    return ProtocolLogLevel.Info;
                case LogLevel.Warning:
                    return ProtocolLogLevel.Warning;
                case LogLevel.Error:
                    return ProtocolLogLevel.Error;
                case LogLevel.Debug:
                    return ProtocolLogLevel.Debug;
                case LogLevel.Trace:
                    return ProtocolLogLevel.Trace;
                default:
                    return ProtocolLogLevel.Debug;
            }
        }

        /// <summary>
        /// Runs when the library reports the connection closed. The Ctrl+Alt+Del handler and metric
        /// tracker are stopped first in every case. If TriggerAutoReconnect takes over, the method
        /// returns before clearing the connection, tokens and _self, so the reconnect can reuse
        /// them.
        /// </summary>
        private void CurrentConnection_Disconnected(object sender, DisconnectEventArgs e)
        {
            Log.Debug($"CurrentConnection_Disconnected called (DisconnectionReason: {e.DisconnectionReason})");

            _windowManager.DeleteCtrlAltDelHandler();
            MetricTracker.Stop();

            if (TriggerAutoReconnect(e))
            {
                return;
            }

            _self = null;

            _wsTokenProvider?.Dispose();
            _gwTokenRefresher?.Dispose();

            _currentConnection = null;
            _settingsInteractor.ResetInSessionPermissions();

            DisconnectReason reason;
            // A server close becomes ClosedByAgent, while user requests, endpoint closes and
            // watchdog timeouts all become UserRequested. Idle closes keep their meaning and every
            // other reason becomes ProtocolError. A watchdog timeout reaches this switch only when
            // auto reconnect was refused.
            switch (e.DisconnectionReason)
            {
                case DisconnectionReason.ClosedByDcvServer:
                    reason = DisconnectReason.ClosedByAgent;
                    break;
                case DisconnectionReason.UserRequested:
                case DisconnectionReason.EndpointClosed:
                case DisconnectionReason.WatchdogTimeout:
                    reason = DisconnectReason.UserRequested;
                    break;
                case DisconnectionReason.IdleClientClosed:
                    reason = DisconnectReason.IdleClientClosed;
                    break;
                default:
                {
                    reason = DisconnectReason.ProtocolError;
                    break;
                }
            }

            string disconnectionReason = e.DisconnectionReason.ToString();
            // The metric carries the library's numeric reason, not the mapped DisconnectReason,
            // unless the topology override below replaces it.
            long disconnectReasonCode = (int) e.DisconnectionReason;
            // A session closed by ConnectionLayoutChanged for a layout mismatch reports that cause
            // instead of whatever the library gave.
            if (_failedTopologyMap)
            {
                reason = DisconnectReason.TopologyMismatch;
                disconnectReasonCode = (int)DisconnectReason.TopologyMismatch;
                disconnectionReason = "Mismatched local and remote display layout.";

            }
            _windowManager.CloseInSession(reason, disconnectionReason);
            State = ProtocolState.Closed;
            Metric.EmitDisconnectMetric(disconnectReasonCode, GetDcvClientVersion(), Protocols.DCV);
        }

        /// <summary>
        /// Returns true when it has started a reconnect, which tells the disconnect handler to keep
        /// the connection state. Only a watchdog timeout qualifies, and only with a non-zero
        /// AutoReconnectLimit and an available token. The reconnect reuses _connectionConfiguration
        /// with the provider's current token, which ApplyReconnectInfo may have replaced, and with
        /// the dropped connection's client extension data.
        /// </summary>
        private bool TriggerAutoReconnect(DisconnectEventArgs e)
        {
            if (e.DisconnectionReason != DisconnectionReason.WatchdogTimeout)
            {
                return false;
            }

            if (AutoReconnectLimit == 0 || string.IsNullOrEmpty(_wsTokenProvider?.AuthenticationToken))
            {
                Log.Info("Auto reconnect has been disabled by policy.");
                return false;
            }

            // Shows the overlay on the UI thread before connecting; OnSuccessfulConnection removes
            // it with EndReconnectSession.
            ShowReconnectOverlay();

            Log.Info($"Reconnecting session: {_connectionConfiguration.SessionID}");

            // Must be set before DCVConnect, because the connect paths check IsReconnecting to
            // turn off endpoint and transport fallback and to decide whether to retry.
            State = ProtocolState.Reconnecting;

            _connectionConfiguration.AuthToken = _wsTokenProvider?.AuthenticationToken;
            _connectionConfiguration.ClientExtensionData = _currentConnection?.ClientExtensionData;

            _wsTokenProvider?.Dispose();
            // The new provider's component becomes the only custom component. The connect paths
            // add the data channel back before calling ConnectAsync.
            _wsTokenProvider = new WAdapter.TokenProvider(_connectionConfiguration.AuthToken);
            _connectionConfiguration.customComponents = new[] { _wsTokenProvider.Component };

            DCVConnect();

            return true;
        }

        private void ShowReconnectOverlay()
        {
            _windowManager.ExecuteOnMainThread(() =>
            {
                _windowManager.BeginReconnectSession();
            });
        }

        /// <summary>
        /// Version reported with every disconnect metric.
        /// </summary>
        private static string GetDcvClientVersion()
        {
            return DcvWpf.Dcv.LibraryInformation.ClientVersion.ToString();
        }

        /// <summary>
        /// Wires the new connection after each successful connect: disconnect handling, keyboard
        /// shortcuts, layout and streaming status, idle warnings, then audio/video. The webcam name
        /// comes from the previous AV plugin when that plugin had a webcam attached, so a reconnect
        /// keeps the current camera. Otherwise, with remember-state on and the saved video setting
        /// enabled, the saved device name is used and a metric is emitted.
        /// </summary>
        private void SetupHandles()
        {
            _currentConnection.Disconnected += CurrentConnection_Disconnected;
            string peripheralDeviceName = null;
            DCVSessionPeripheralSettingsPersistenceEntity peripheralSettings =
                _settingsInteractor.GetPeripheralDevicesSettings();

            bool isMicrophoneEnabled = peripheralSettings.AudioInSettings.Enabled;
            PeripheralDeviceSettingPersistenceEntity videoInSettings = peripheralSettings.VideoInSettings;
            bool isRememberStateSettings = peripheralSettings.RememberStateSettings;

            SetupKeyboardShortcuts();
            SetupLayoutChangedHandler();
            HandleIdleDisconnectTimeoutEvents();

            if (_avPlugin != null && _avPlugin._attachedWebcam != null)
            {
                peripheralDeviceName = _avPlugin._attachedWebcam.DeviceName;
            }

            if (videoInSettings?.Enabled == true && peripheralDeviceName == null && isRememberStateSettings)
            {
                peripheralDeviceName = videoInSettings.DeviceName;
                Metric.Emit(Operation.SetSessionPeripheralsStateSettings, MetricName.PeripheralWebcamInitialConfig,
                    1f);
            }

            // Constructed last, after the webcam name is settled; the microphone flag comes
            // straight from the saved audio-in settings.
            _avPlugin = new DcvAVPlugin(_currentConnection.Audio, _currentConnection.Webcam, peripheralDeviceName, 
                isMicrophoneEnabled, isRememberStateSettings);
        }

        
        /// <summary>
        /// Handles the session idle disconnect timeout events
        /// </summary>
        private void HandleIdleDisconnectTimeoutEvents()
        {
            // Handling WarningEvents shared by DCV
            _currentConnection.Info.PropertyChanged += (s, e) =>
            {
                // Only the idle warning time matters here; other ConnectionInfo changes are
                // ignored.
                if (e.PropertyName != nameof(ConnectionInfo.ClosureTimeIdleWarningUTC))
                {
                    return;
                }

                // A cleared warning time means the idle warning no longer applies, so the open
                // dialogs are closed and nothing new is shown.
                if (!_currentConnection.Info.ClosureTimeIdleWarningUTC.HasValue)
                {
                    CloseAllDialogs();
                    return;
                }

                // Dialogs are closed before a new warning is shown, so a changed warning time
                // replaces the previous dialog instead of adding a second one.
                CloseAllDialogs();
                var closureTimeIdleWarning = _currentConnection.Info.ClosureTimeIdleWarningUTC.Value.ToLocalTime();
                TimeSpan timeDifference = closureTimeIdleWarning - DateTime.Now;

                // Seconds left are rounded up: a warning time 29.2 seconds ahead gives 30. A time
                // already in the past gives a negative value, which is clamped to 0, and then no
                // dialog or toast is shown.
                int totalSeconds = (int)Math.Ceiling(timeDifference.TotalSeconds);

                int totalNotificationTime = Math.Max(0, totalSeconds);
                if (totalNotificationTime > 0)
                {
                    // Trigger our custom Idle timeout dialog
                    _windowManager.ExecuteOnMainThread(() =>
                    {
                        // The dialog is created on the UI thread and given the remaining seconds
                        // computed above.
                        _dialogService.ShowDialog<IdleDisconnectTimeoutViewModel, Common.UseCases.IdleDisconnectTimeout.IdleDisconnectTimeoutPresenter,
                            Common.UseCases.IdleDisconnectTimeout.IIdleDisconnectTimeoutPresenterInput,
                            Common.UseCases.IdleDisconnectTimeout.IIdleDisconnectTimeoutPresenterOutput>(false, (vm, p) =>
                        {
                            vm.SetRemainingTime(totalNotificationTime);
                        });
                    });

                    // Trigger a sweet OS toast notification
                    var toastNotifier = new SystemNotification();
                    // A system toast is shown alongside the in-window dialog, with the same
                    // localized title and a generic message.
                    toastNotifier.ShowIdleTimeoutToastContentNotification(
                        LocalizedStrings.IDLE_DISCONNECT_TIMEOUT_TITLE,
                        LocalizedStrings.IDLE_DISCONNECT_TIMEOUT_GENERIC_MESSAGE);
                }

                return;
            };
        }

        private void CloseAllDialogs()
        {
            _windowManager.CloseAllDialogs();
        }

        /// <summary>
        /// A new CurrentLayout goes to ConnectionLayoutChanged and a new StreamingStatus goes to
        /// ConnectionStreamingStatusChanged. SetupHandles subscribes this once for each connection
        /// object.
        /// </summary>
        private void SetupLayoutChangedHandler()
        {
            _currentConnection.Display.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(_currentConnection.Display.CurrentLayout))
                {
                    ConnectionLayoutChanged(_currentConnection.Display.CurrentLayout);
                }
                else if (e.PropertyName == nameof(_currentConnection.Display.StreamingStatus))
                {
                    ConnectionStreamingStatusChanged(_currentConnection.Display.StreamingStatus);
                }
            };
        }

        /// <summary>
        /// Started moves State to Streaming. Stopped moves it to WaitingForNewLayout until a layout
        /// is applied or streaming starts again. Only the first Started after Initialize emits the
        /// success metric, notifies the window manager and stops the login timer.
        /// </summary>
        private void ConnectionStreamingStatusChanged(DisplayStreamingStatus streamingStatus)
        {
            Log.Debug($"Protocol Streaming Status Changed to {streamingStatus}");

            if (streamingStatus == DisplayStreamingStatus.Started)
            {
                if (!_streamingStarted)
                {
                    // This condition is triggered only once
                    Log.Info("WSPv2 WorkSpace StreamingSuccess");
                    EmitStreamingMetric(MetricResult.Success);
                    _streamingStarted = true;

                    // This must be called after the streaming is successfully connected
                    _windowManager.OnStreamingStarted();

                    LoginTimeTracker.Stop();

                    if (BrokerResource?.AuthBlob == "{}")
                    {
                        // DCV servers do not support the SAS sequence in some cases, this is a known limitation but
                        // we don't want to show an error to the user.
                        SendCtrlAltDel();
                    }

                }

                // When Ctrl-Alt-Del is triggered at the remote end, the stream is stopped and then the
                // streaming will start again here

                // Also called when reconnected
                State = ProtocolState.Streaming;
                // Repeated on every Started status, so the file transfer permission is refreshed
                // after each restart of the stream, including after reconnects.
                SetFileStoragePermissionAndSubscribeToChanges();
            }
            else if (streamingStatus == DisplayStreamingStatus.Stopped)
            {
                State = ProtocolState.WaitingForNewLayout;
            }
        }

        /// <summary>
        /// Sets or clears display affinity on every in-session window handle; passing 0 clears it.
        /// A failing call only logs the window handle and error code, and the loop goes on to the
        /// remaining windows.
        /// </summary>
        private void SetCaptureProtectionToWindows(bool enabled)
        {
            if (_windowManager == null)
            {
                return;
            }

            foreach (var hwnd in _windowManager.WindowHandles)
            {
                if (NativeMethods.SetWindowDisplayAffinity(hwnd,
                        enabled ? 1u : 0u) == 0)
                {
                    Log.Warning("Failed to set window display affinity window 0x{0:X}: 0x{1:X}", hwnd,
                        NativeMethods.GetLastError());
                }
            }
        }

        /// <summary>
        /// Always builds three dimensions. When the session has a recorded DCV endpoint from the
        /// extended path, it grows the array by two and fills the last two slots with gateway type
        /// and IP version, giving five.
        /// </summary>
        private void EmitStreamingMetric(MetricResult result)
        {
            string host = _connectionConfiguration.Host;
            string protocol = _connectionConfiguration.Transport.ToString().ToUpper();
            string port = _connectionConfiguration.Port.ToString();

            var dimensions = new KeyValuePair<Dimension, string>[]
            {
                new(Dimension.Port, port),
                new(Dimension.Protocol, protocol),
                new(Dimension.HostName, host),
            };

            if (_sessionManager.CurrentSession.DcvConnectionEndpoint != null)
            {
                var gatewayType = _sessionManager.CurrentSession.DcvConnectionEndpoint.gatewayType.ToString().ToUpper();
                var ipVersion = _sessionManager.CurrentSession.DcvConnectionEndpoint.ipVersion.ToString().ToUpper();

                Array.Resize(ref dimensions, dimensions.Length + 2);
                dimensions[^2] = new(Dimension.GatewayType, gatewayType);
                dimensions[^1] = new(Dimension.IpVersion, ipVersion);
            }

            Metric.Emit(Operation.StreamingMetricSuffix, result, dimensions);
        }


        /// <summary>
        /// The server's monitor count must match the number of local in-session windows, or another
        /// layout is requested up to MaxTopologyRequestRetry times. For example, with 2 monitors
        /// reported and 3 windows, the first five mismatches each request a new layout and the
        /// sixth closes the session. On a match, window sizing runs on the UI thread.
        /// </summary>
        private void ConnectionLayoutChanged(MonitorsLayout layout)
        {
            if (State == ProtocolState.Disconnecting || State == ProtocolState.Closed)
            {
                Log.Debug($"Layout changed callback when connection is not available");
                return;
            }

            if (layout == null)
            {
                Log.Warning("ConnectionLayoutChanged called, but layout is null");
                return;
            }

            // The mapped topologies also feed metricHelper, which GetToplogySize reads.
            var topologies = DcvTopologyMapper.MapMonitorsToTopology(layout.Monitors);
            metricHelper.LatestTopology = topologies;

            if (topologies.Count != _windowManager.GetInsessionWindowCount())
            {
                if(requestTopologyRetryCount < MaxTopologyRequestRetry)
                {
                    requestTopologyRetryCount++;
                    Log.Warning($"Number of heads and actual window count is different ({topologies.Count}, expected: {_windowManager.GetInsessionWindowCount()}). Requesting another topology (RequstCount: {requestTopologyRetryCount}, MaxRetryCount: {MaxTopologyRequestRetry})");
                    _windowManager.ExecuteOnMainThread(() => {
                        ((ITopologyUpdateProtocolAdapter)this).RequestTopology();
                    });
                }
                else
                {
                    requestTopologyRetryCount = 0;
                    // This flag makes the later failure reporting in the disconnect and connect
                    // paths report TopologyMismatch as well.
                    _failedTopologyMap = true;
                    Log.Warning($"Reached MaxTopologyRequestRetry: {MaxTopologyRequestRetry}, call CloseInSession with WSPTopologyMismatch reason");
                    _windowManager.CloseInSession(DisconnectReason.TopologyMismatch,
                        "Mismatched local and remote display layout.");
                    State = ProtocolState.Closed;
                    Metric.EmitDisconnectMetric((long)DisconnectReason.TopologyMismatch, GetDcvClientVersion(), Protocols.DCV);
                }

                return;
            }

            _windowManager.ExecuteOnMainThread(() =>
            {
                List<ContentControl> contentControls = new List<ContentControl>();

                // Calling this must happen on a UI thread
                _windowManager.RealignWindowOrderBasedOnRetrievedTopologies(topologies);
                // The loop below indexes these offset topologies by monitor index, relying on the
                // count check above to keep monitors and windows in step.
                var offsetTopologies = _windowManager.GetProtocolTopologies();

                // Before changing the layout, it is better to disable capture protection.
                // This way we can prevent randomly losing the content of some windows.
                SetCaptureProtectionToWindows(false);

                if (TeamsOptimizationEnabled)
                {
                    ((WpfWindowManager)_windowManager).HandleReparenting(offsetTopologies.Count > 1);
                }

                // Each content control gets the monitor's pixel size divided by the topology's DPI
                // factor. A 3840 x 2160 monitor with DpiX and DpiY of 2 gets a 1920 x 1080
                // control.
                for (int index = 0;
                     index < _currentConnection.Display.CurrentLayout.Monitors.Length;
                     index++)
                {
                    var monitor = _currentConnection.Display.CurrentLayout.Monitors[index];
                    Log.Debug($"Getting control at {index}: {monitor.Width}x{monitor.Height}" +
                              $"@{offsetTopologies[index].DpiX}x{offsetTopologies[index].DpiY}");

                    var contentControl = _windowManager.GetContentControlAt(index);
                    contentControl.Width = monitor.Width / offsetTopologies[index].DpiX;
                    contentControl.Height = monitor.Height / offsetTopologies[index].DpiY;
                    contentControls.Add(contentControl);
                }

                // Sync windows' topologies with DCV WindowsClient library
                _currentConnection.Display.SyncRenderingContainers(contentControls.ToArray());
                // Capture protection is turned back on only after the rendering containers are
                // synced, matching the disable done before the layout change.
                OnTopologyChanged();
                // Registered again after each applied layout; the disconnect handler removes it.
                _windowManager.SetCtrlAltDelHandler(SendCtrlAltDel);

                // The awaited layout is in place: a display that kept streaming through it streams again.
                if (State == ProtocolState.WaitingForNewLayout && _currentConnection.Display.StreamingStatus == DisplayStreamingStatus.Started)
                {
                    State = ProtocolState.Streaming;
                }
            });

            // Reset on the calling thread right after the UI work is queued, so the next mismatch
            // starts a fresh retry count.
            requestTopologyRetryCount = 0;
            return;
        }


        /// <summary>
        /// Reparenting is supposed to occur after the transitionView is closed. This function indirectly will
        /// reparented the windows through _windowManager.HandleReparenting
        /// </summary>
        private void TriggerReparenting()
        {
            // Skipped while no session is active. Otherwise the work is queued to the application
            // dispatcher so the window changes run on the UI thread whoever the caller is, and the
            // flag is checked again there.
            if (State == ProtocolState.Closed ||
                State == ProtocolState.Disconnecting ||
                State == ProtocolState.Init)
            {
                return;
            }

            // runs the code on the right thread
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (TeamsOptimizationEnabled)
                {
                    ((WpfWindowManager)_windowManager).HandleReparenting(_windowManager.GetInsessionWindowCount() > 1);
                }
            });
        }

        private void SendCtrlAltDel()
        {
            Log.Debug("Sending CtrlAltDel");
            // Needs a live connection with an available keyboard; otherwise it only logs an error.
            // It is called from the first-frame path and from the window manager's Ctrl+Alt+Del
            // handler.
            if (_currentConnection == null || !_currentConnection.Input.IsKeyboardAvailable)
            {
                Log.Error("Input keyboard not yet available");
                return;
            }

            _currentConnection?.Input?.TriggerKeyboardShortcut(DCVShortcut.CtrlAltDel);
        }

        /// <summary>
        /// The shortcut event handler invokes the event's UserData when it is an Action, and each
        /// registration below passes one of the injected menu actions as that callback. All keys
        /// are right-side: Control+Alt+Enter toggles full screen, Control+Alt+F12 disconnects,
        /// Control+Alt+Shift+F11 escapes focus, and Control+Alt+ArrowDown minimizes. A shortcut is
        /// registered only when its action was injected.
        /// </summary>
        private void SetupKeyboardShortcuts()
        {
            _currentConnection.Input.KeyboardShortcutEvent += (s, e) => (e.UserData as Action)?.Invoke();

            if (_fullscreenToggler != null)
            {
                var fullscreenToggleShortcut = new DCVShortcut();
                fullscreenToggleShortcut.Add("Control", KeyboardLocation.RightSide, autoRepeat: true);
                fullscreenToggleShortcut.Add("Alt", KeyboardLocation.RightSide, autoRepeat: true);
                fullscreenToggleShortcut.Add("Enter", KeyboardLocation.RightSide, autoRepeat: true);
                _currentConnection.Input.RegisterKeyboardEvent(fullscreenToggleShortcut, _fullscreenToggler.ToggleFullScreenMode);
            }

            if (_disconnectionTrigger != null)
            {
                var disconnectShortcut = new DCVShortcut();
                disconnectShortcut.Add("Control", KeyboardLocation.RightSide, autoRepeat: true);
                disconnectShortcut.Add("Alt", KeyboardLocation.RightSide, autoRepeat: true);
                disconnectShortcut.Add("F12", KeyboardLocation.RightSide, autoRepeat: true);
                _currentConnection.Input.RegisterKeyboardEvent(disconnectShortcut, _disconnectionTrigger.DisconnectWorkspace);
            }

            if (_focusEscapeTrigger != null)
            {
                var focusEscapeShortcut = new DCVShortcut();
                focusEscapeShortcut.Add("Control", KeyboardLocation.RightSide, autoRepeat: true);
                focusEscapeShortcut.Add("Alt", KeyboardLocation.RightSide, autoRepeat: true);
                focusEscapeShortcut.Add("Shift", KeyboardLocation.RightSide, autoRepeat: true);
                focusEscapeShortcut.Add("F11", KeyboardLocation.RightSide, autoRepeat: true);
                _currentConnection.Input.RegisterKeyboardEvent(focusEscapeShortcut, _focusEscapeTrigger.FocusEscapeSession);
            }

            if (_minimizeClientTrigger != null)
            {
                var minimizeShortcut = new DCVShortcut();
                minimizeShortcut.Add("Control", KeyboardLocation.RightSide, autoRepeat: true);
                minimizeShortcut.Add("Alt", KeyboardLocation.RightSide, autoRepeat: true);
                minimizeShortcut.Add("ArrowDown", KeyboardLocation.RightSide, autoRepeat: true);
                _currentConnection.Input.RegisterKeyboardEvent(minimizeShortcut, _minimizeClientTrigger.MinimizedClient);
            }
        }

        bool ISetupProtocolAdapter.ShuttingDown { set => _shuttingDown = value; }

        bool IProtocolAdapter.SafeTerminateAfterExit => true;

        int IProtocolSettingsAdapter.MaxNumberOfScreens => 4;

        /// <summary>
        /// Reports QUIC only when the live connection's transport is Quic; with no connection it
        /// reports WebSocket/TCP.
        /// </summary>
        string IProtocolSettingsAdapter.ConnectionType => _currentConnection?.Info?.TransportType == TransportType.Quic ?
                                                                "(Quic/UDP)" : "(WebSocket/TCP)";

        string IProtocolAdapter.Name => "DCV";
        IAVPlugin IProtocolAdapter.AVPlugin => _avPlugin;

        void ISetupProtocolAdapter.CleanupResourcesForWindow(int index)
        {
        }

        /// <summary>
        /// Cancels the token first, so a pending connect attempt or the wait between reconnect
        /// attempts stops, then asks the live connection to disconnect. Failures are logged and not
        /// rethrown, so the returned task does not fault from the disconnect call.
        /// </summary>
        async Task ISetupProtocolAdapter.DisconnectSession()
        {
            _cancellationTokenSource.Cancel();

            if (_currentConnection != null)
            {
                State = ProtocolState.Disconnecting;
                try
                {
                    await _currentConnection.DisconnectAsync();
                    Log.Debug("Dcv currentConnection.DisconnectAsync called");
                }
                catch (Exception e)
                {
                    Log.Error($"Dcv currentConnection.DisconnectAsync failed: {e.Message} : {e.StackTrace}");
                }
            }
        }

        /// <summary>
        /// Reports reconnect as disabled to the caller, since reconnecting is driven from inside
        /// this adapter.
        /// </summary>
        AutoReconnectState ISetupProtocolAdapter.GetAutoReconnectState()
        {
            // Reconnection is handled at the CurrentConnection_Disconnected event
            return new AutoReconnectState()
            {
                ReconnectEnabled = false
            };
        }

        /// <summary>
        /// Deinitializes the library only if this process initialized it, and clears the guard so a
        /// later constructor can initialize it again.
        /// </summary>
        void ISetupProtocolAdapter.ShutDown()
        {
            if (_hasSingletonesInitialized)
            {
                DcvWpf.Dcv.Deinitialize();
                _hasSingletonesInitialized = false;
            }
        }

        /// <summary>
        /// Checks BrokerResource, creates a fresh cancellation source, moves State through
        /// Initializing to Connecting and clears the per-session flags. With extended endpoints,
        /// ProbeEndpoints filters them to reachable ones, falling back to the full list when none
        /// answer; legacy configurations skip probing. The connect runs asynchronously in
        /// DCVConnect, so this method returns before the connection exists.
        /// </summary>
        void ISetupProtocolAdapter.Initialize()
        {
            if (BrokerResource == null)
            {
                Log.Error("Missing resources to initialize");
                return;
            }

            Log.Info($"Initializing session: {BrokerResource.SessionId}");

            State = ProtocolState.Initializing;
            _cancellationTokenSource = new CancellationTokenSource();

            State = ProtocolState.Connecting;
            _streamingStarted = false;
            _failedTopologyMap = false;

            if (BrokerResource.ExtendedDCVEndpoints.Count > 0)
            {
                foreach (var endpoint in BrokerResource.ExtendedDCVEndpoints)
                {
                    Log.Info($"Supported endpoint: \"{endpoint}\", session ID: {BrokerResource.SessionId}");
                }

                _endpointsToTry = ProbeEndpoints();

                // Try all endpoints if none have been reachable
                if (_endpointsToTry.Count == 0)
                {
                    _endpointsToTry = BrokerResource.ExtendedDCVEndpoints;
                }

                foreach (var endpoint in _endpointsToTry)
                {
                    Log.Info($"Reachable endpoint: \"{endpoint}\", session ID: {BrokerResource.SessionId}");
                }
            }
            else
            {
                Log.Info($"Supported endpoint: \"{BrokerResource.DcvTcpGatewayHost},{BrokerResource.TcpPort}\", " +
                    $"session ID: {BrokerResource.SessionId}");
            }

            DCVConnect();
        }

        /// <summary>
        /// Endpoints the extended connect path tries in order. After a successful connection it is
        /// narrowed to the single working endpoint, so reconnects go back to it.
        /// </summary>
        private List<ExtendedDCVEndpoint> _endpointsToTry;

        /// <summary>
        /// Tries each endpoint in order, building the configuration from scratch when no host is
        /// set yet and updating it in place otherwise. Success stores the endpoint for reconnects
        /// and in the current session. A failure moves on only during a first connection and only
        /// for a transport error or an unreachable server; otherwise the loop stops. The last
        /// result is returned, success or failure, and an empty list throws.
        /// </summary>
        private async Task<DcvConnectResult> DCVConnectExtendedEndpoints(List<ExtendedDCVEndpoint> reachableEndpoints)
        {
            if (reachableEndpoints.Count == 0)
            {
                throw new InvalidOperationException("No endpoints to attempt a connection.");
            }

            DcvConnectResult result = null;
            for (int i = 0; i < reachableEndpoints.Count; ++i)
            {
                var endpoint = reachableEndpoints[i];
                Log.Info("Attempting to establish connection to DCV WorkSpace endpoint \"{endpoint}\", session ID: {sessionId}, is reconnection: {isReconnecting}",
                    endpoint.ToString(), BrokerResource.SessionId, IsReconnecting());

                if (string.IsNullOrEmpty(_connectionConfiguration.Host))
                {
                    _connectionConfiguration = GetDcvConfiguration(endpoint);
                }
                else
                {
                    UpdateDCVConnectionConfiguration(endpoint);
                }

                if (ShouldAddDataChannelToConnectionConfiguration())
                {
                    AddDataChannelToConnectionConfiguration();
                }

                result = await DcvWpf.Dcv.ConnectAsync(_connectionConfiguration, _cancellationTokenSource.Token)
                    .ConfigureAwait(false);

                if (NoErrorOnConnection(result))
                {
                    Log.Info("Connection established to DCV WorkSpace endpoint \"{endpoint}\", session ID: {sessionId}, is reconnection: {isReconnecting}", 
                        endpoint.ToString(), BrokerResource.SessionId, IsReconnecting());

                    // Save the endpoint for reconnections
                    _endpointsToTry = new List<ExtendedDCVEndpoint> { endpoint };
                    _sessionManager.CurrentSession.DcvConnectionEndpoint = endpoint;
                    break;
                }

                Log.Error(
                    "Unable to connect with endpoint \"{endpoint}\" ({result}), session ID: {sessionId}, is reconnection: {isReconnecting}",
                    endpoint.ToString(), result.ConnectionFailureReason, BrokerResource.SessionId, IsReconnecting());

                // If we are reconnecting or ongoing connection had a catatrophic failure, break out of the loop
                if (IsReconnecting() || (!HasTransportError(result) && !IsServerUnreachable(result)))
                {
                    break;
                }

                if (i < reachableEndpoints.Count - 1) { Log.Info("Falling back to next endpoint"); }
                else { Log.Error("No endpoints left to try"); }

                // Before the next endpoint the old provider is disposed, and the component array
                // is rebuilt from the new provider plus a refreshed data channel.
                _wsTokenProvider?.Dispose();
                _wsTokenProvider = new WAdapter.TokenProvider(_connectionConfiguration.AuthToken);
                if (ShouldAddDataChannelToConnectionConfiguration())
                {
                    RefreshDataChannelInConnectionConfiguration();
                }

                _connectionConfiguration.customComponents = new[] { _wsTokenProvider.Component };
            }

            return result;
        }

        /// <summary>
        /// Single-endpoint path for brokers without extended endpoints. When the broker prefers
        /// Auto or Quic transport, a transport error on a first connection, or an unreachable
        /// server at any time, leads to one retry over WebSocket. That retry uses the broker's TCP
        /// gateway host, port and path with a fresh token provider.
        /// </summary>
        private async Task<DcvConnectResult> DCVConnectLegacyEndpoints()
        {
            if (string.IsNullOrEmpty(_connectionConfiguration.Host))
            {
                _connectionConfiguration = GetDcvConfiguration();
            }

            Log.Info($"Attempting to establish connection to DCV WorkSpace endpoint \"{DcvConfEndpointToString()}\", " +
                $"session ID: {BrokerResource.SessionId}, is reconnection: {IsReconnecting()}");

            if (ShouldAddDataChannelToConnectionConfiguration())
            {
                AddDataChannelToConnectionConfiguration();
            }

            var result = await DcvWpf.Dcv.ConnectAsync(_connectionConfiguration, _cancellationTokenSource.Token)
                              .ConfigureAwait(false);

            // In case preferred transport type is auto
            if (BrokerResource.DCVTransportType == DcvTransportType.Auto ||
                    BrokerResource.DCVTransportType == DcvTransportType.Quic)
            {
                if ((!IsReconnecting() && HasTransportError(result)) || IsServerUnreachable(result))
                {
                    Log.Error($"Unable to connect with endpoint \"{_connectionConfiguration.Host}," +
                        $"{_connectionConfiguration.Port}\" ({result.ConnectionFailureReason}), session ID: {BrokerResource.SessionId}," +
                        $" is reconnection: {IsReconnecting()}");

                    Log.Error("Unable to connect using QUIC. Falling back to websocket");

                    Log.Info($"Attempting to establish connection to DCV WorkSpace endpoint \"{DcvConfEndpointToString()}\", " +
                        $"session ID: {BrokerResource.SessionId}, is reconnection: {IsReconnecting()}");

                    _connectionConfiguration.Transport = TransportType.WebSocket;
                    _connectionConfiguration.Host = BrokerResource.DcvTcpGatewayHost;
                    _connectionConfiguration.Port = BrokerResource.TcpPort.Value;
                    _connectionConfiguration.WebUrlPath = BrokerResource.DCVTcpGatewayPath;
                    _wsTokenProvider?.Dispose();
                    _wsTokenProvider = new WAdapter.TokenProvider(_connectionConfiguration.AuthToken);
                    _connectionConfiguration.customComponents = new[] { _wsTokenProvider.Component };
                    if (ShouldAddDataChannelToConnectionConfiguration())
                    {
                        RefreshDataChannelInConnectionConfiguration();
                    }

                    result = await DcvWpf.Dcv.ConnectAsync(_connectionConfiguration, _cancellationTokenSource.Token)
                                  .ConfigureAwait(false);
                }
            }

            if (NoErrorOnConnection(result))
            {
                Log.Info($"Connection established to DCV WorkSpace endpoint \"{DcvConfEndpointToString()}\", " +
                    $"session ID: {BrokerResource.SessionId}, is reconnection: {IsReconnecting()}");
            }
            else
            {
                Log.Error($"Unable to connect with endpoint \"{DcvConfEndpointToString()}\" ({result.ConnectionFailureReason}), session ID: {BrokerResource.SessionId}, is reconnection: {IsReconnecting()}");
            }

            return result;
        }

        /// <summary>
        /// The data channel is attached only for WorkSpace resources and only when the message DLL
        /// is present and loads.
        /// </summary>
        private bool ShouldAddDataChannelToConnectionConfiguration()
        {
            return BrokerResource.ResourceType == DcvResourceType.WorkSpace &&
                    IsPhotonDataChannelDLLLoadable();
        }

        /// <summary>
        /// Looks for the DLL beside the executing assembly and loads it with Assembly.LoadFile on
        /// every call. A missing file or a load exception logs a warning and returns false.
        /// </summary>
        private bool IsPhotonDataChannelDLLLoadable()
        {
            var workspacesWindowsClientExecuteableDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var photonDataChanelDLLFilePath = Path.Combine(workspacesWindowsClientExecuteableDir,
                                                           PhotonDataChannelDLL);

            if (!File.Exists(photonDataChanelDLLFilePath))
            {
                Log.Warning($"The PhotonDataChannel Dll file is not found");
                return false;
            }

            try
            {
                Assembly.LoadFile(photonDataChanelDLLFilePath);
                return true;
            }
            catch (Exception ex)
            {
                Log.Warning($"Failed to load the Photon Data channel DLL: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Formats the current configuration for logs, showing TCP for WebSocket and QUIC for any
        /// other transport.
        /// </summary>
        private string DcvConfEndpointToString()
        {
            return $"hostname: {_connectionConfiguration.Host}, transport: {(_connectionConfiguration.Transport == TransportType.WebSocket ? "TCP" : "QUIC")}, port: {_connectionConfiguration.Port}";
        }

        /// <summary>
        /// Add the dataChannel to the connection configuration ONLY IF we are creating a connection with a WSP resource
        /// </summary>
        private void AddDataChannelToConnectionConfiguration()
        {
            // Handlers are removed before being added, so repeated calls across retries and
            // reconnects leave one subscription of each on the shared instance. The data channel
            // component is appended after the components already configured, such as the token
            // provider.
            workSpacesDataChannel = WorkSpacesWindowsDataChannel.GetInstance();
            workSpacesDataChannel.NotifyLifeCycleHookStatusReceived -= NotifyLifeCycleHookStatus;
            workSpacesDataChannel.NotifyUserProfileLoadStatusReceived -= NotifyUserProfileLoadStatus;

            workSpacesDataChannel.NotifyLifeCycleHookStatusReceived += NotifyLifeCycleHookStatus;
            workSpacesDataChannel.NotifyUserProfileLoadStatusReceived += NotifyUserProfileLoadStatus;

            var customComponents = new List<CustomComponent>(_connectionConfiguration.customComponents);
            customComponents.Add(workSpacesDataChannel.DataChannel);

            _connectionConfiguration.customComponents = customComponents.ToArray();
        }

        private void RefreshDataChannelInConnectionConfiguration()
        {
            // When refreshing dataChannel, remove channel with the same identifier from connection configuration
            // In this case, handle the situation if remove() does not find any channel to remove
            _connectionConfiguration.customComponents = _connectionConfiguration.customComponents
              .Where(component => !ReferenceEquals(component, workSpacesDataChannel.DataChannel)).ToArray();

            AddDataChannelToConnectionConfiguration();
        }

        /// <summary>
        /// Typically, triggered after the agent, executes the pre and post lifecycle hook scripts.
        /// We also track the updates other than "Not started" state because DCV starts the WSP session even if the script is not started.
        /// Unlike this behavior, WSP waits for the agent to update whether the scripts are executed or not executed yet.
        /// </summary>
        private void NotifyLifeCycleHookStatus(NotifyLifecycleHookStatusMessage message)
        {
            // Executing shows the transition view with a scripts message and TimedOut ends it.
            // Completed and Failed only log, and any other status logs a warning.
            switch (message.HookStatus)
            {
                case LifecycleHookStatus.Completed:
                    Log.Info("Successfully executed session scripts.");
                    break;
                case LifecycleHookStatus.Executing:
                    StartTransitionViewWithTextMessage(LocalizedStrings.SESSION_SCRIPTS_EXECUTING);
                    break;
                case LifecycleHookStatus.TimedOut:
                    Log.Warning("Executing the session scripts timed out, proceeding with the streaming with default settings");
                    EndTransitionView();
                    break;
                case LifecycleHookStatus.Failed:
                    Log.Warning("Failed executing the session scripts, proceeding with the streaming with default settings");
                    break;
                default:
                    Log.Warning($"Unhandled LifeCycleStatusMessage: {message.HookStatus}");
                    break;
            }
        }

        /// <summary>
        /// This indicates the user profile from DDC is loaded or failed and streaming will start.
        /// </summary>
        private void NotifyUserProfileLoadStatus(NotifyUserProfileLoadStatusMessage message)
        {
            // Loading shows the transition view with a profile message and Completedhavingerrors
            // ends it; the other statuses only log.
            switch (message.UserProfileLoadStatus)
            {
                case UserProfileLoadStatus.Completed:
                    Log.Info("Successfully loaded user profile.");
                    break;
                case UserProfileLoadStatus.Loading:
                    StartTransitionViewWithTextMessage(LocalizedStrings.USER_PROFILE_LOADING);
                    break;
                case UserProfileLoadStatus.Completedhavingerrors:
                    EndTransitionView();
                    break;
                case UserProfileLoadStatus.Failed:
                    Log.Warning("Failed loading the user profile, proceeding with streaming.");
                    break;
                default:
                    Log.Warning($"Unhandled user profile load status: {message.UserProfileLoadStatus}");
                    break;
            }
        }

        /// <summary>
        /// Marshals the call to the UI thread. An exception from dispatching is logged as a warning
        /// instead of propagating into the data channel callback.
        /// </summary>
        private void EndTransitionView()
        {
            try
            {
                _windowManager.ExecuteOnMainThread(() =>
                {
                    _windowManager.EndTransitionView();
                });
            }
            catch (Exception ex)
            {
                Log.Warning("Unable to end the transition window", ex);
            }
        }

        /// <summary>
        /// Same pattern as EndTransitionView, with the given message shown in the transition view.
        /// </summary>
        private void StartTransitionViewWithTextMessage(string message)
        {
            try
            {
                _windowManager.ExecuteOnMainThread(() =>
                {
                    _windowManager.StartTransitionViewWithText(message);
                });
            }
            catch (Exception ex)
            {
                Log.Warning($"Unable to Start the transition view with Custom Message, Message: {message} , Exception: ", ex);
            }
        }

        /// <summary>
        /// Connect routine for both first connections and reconnects; it is async void, so callers
        /// do not wait for it. It takes the legacy path when the broker lists no extended
        /// endpoints. Cancellation or an empty endpoint list closes the session as a general
        /// failure. A transport error while reconnecting retries after a delay until
        /// AutoReconnectLimit is passed; other failures close the session with a mapped reason and
        /// metrics.
        /// </summary>
        private async void DCVConnect()
        {
            DcvConnectResult result;
            try
            {
                if (BrokerResource.ExtendedDCVEndpoints.Count == 0)
                {
                    Log.Info("Connecting with legacy endpoint configurations");
                    result = await DCVConnectLegacyEndpoints().ConfigureAwait(false);
                }
                else
                {
                    Log.Info("Connecting with extended endpoint configurations");
                    result = await DCVConnectExtendedEndpoints(_endpointsToTry).ConfigureAwait(false);
                }
            }
            catch (Exception ex) when (ex is TaskCanceledException or InvalidOperationException)
            {
                _windowManager.CloseInSession(DisconnectReason.ProtocolError, ConnectionFailureReason.GeneralFailure.ToString());
                State = ProtocolState.Closed;
                Log.Error("DCV ConnectAsync failed. {e}", ex);

                return;
            }

            if (NoErrorOnConnection(result))
            {
                // Executed on both successful connection and successful reconnection
                OnSuccessfulConnection(result);

                unsuccessfulConsecutiveConnections = 0;

                if (!IsReconnecting())
                {
                    Metric.Emit(Operation.DCV_CONNECT, MetricResult.Success);
                }
            }
            else if (IsReconnecting() && HasTransportError(result))
            {
                // The pre-increment counts this failure before the check. With a limit of 121,
                // failures 1 to 121 retry and the 122nd falls through to closing the session.
                if (++unsuccessfulConsecutiveConnections <= AutoReconnectLimit)
                {
                    Log.Error($"Unable to reconnect ({result.ConnectionFailureReason}). Attempting another reconnect after {AutoReconnectDelayMs}ms");
                    // Waits on the token's handle, so a cancellation from DisconnectSession ends
                    // the wait early; the check below then skips the retry and the failure is
                    // reported.
                    _cancellationTokenSource.Token.WaitHandle.WaitOne(AutoReconnectDelayMs);

                    // Do not reconnect if cancellation has been requested.
                    if (!_cancellationTokenSource.IsCancellationRequested)
                    {
                        _wsTokenProvider?.Dispose();
                        _wsTokenProvider = new WAdapter.TokenProvider(_connectionConfiguration.AuthToken);
                        _connectionConfiguration.customComponents = new[] { _wsTokenProvider.Component };
                        // The recursive call starts a new asynchronous attempt with a new token
                        // provider and returns without waiting for it.
                        DCVConnect();

                        return;
                    }
                }
            }

            // Reached after a successful connection, which needs no further handling here.
            if (NoErrorOnConnection(result))
            {
                return;
            }

            Log.Error($"Unable to connect Dcv Session, Reason: {result.ConnectionFailureReason}");
            long disconnectReasonCode;
            DisconnectReason disconnectionReason;
            // Maps the failure to a disconnect reason and emits a failure metric with an error
            // code for most reasons. SessionNotFound and
            // ConnectionFunctionCalledWithRunningSession get a reason but no metric here.
            switch (result.ConnectionFailureReason)
            {
                // WSP-2662 for the specific case of 4103, we can indicate the proper disconnect reason code in the navControl
                case ConnectionFailureReason.InvalidSessionToken:
                    disconnectionReason = DisconnectReason.InvalidSessionToken;
                    Metric.Emit(Operation.DCV_CONNECT, MetricResult.Failed, KeyValuePair.Create(Dimension.ErrorCode, ErrorCode.FAILED_DCV_CONNECTION_SESSION_TOKEN_EXPIRED.ToString()));
                    break;
                case ConnectionFailureReason.SessionNotFound:
                    disconnectionReason = DisconnectReason.SessionNotFound;
                    break;
                case ConnectionFailureReason.ConnectionFunctionCalledWithRunningSession:
                    disconnectionReason = DisconnectReason.ServerUnreachable;
                    break;
                case ConnectionFailureReason.ServerUnreachable:
                    disconnectionReason = DisconnectReason.ServerUnreachable;
                    Metric.Emit(Operation.DCV_CONNECT, MetricResult.Failed, KeyValuePair.Create(Dimension.ErrorCode, ErrorCode.FAILED_DCV_CONNECTION_HOST_UNREACHABLE.ToString()));
                    break;
                case ConnectionFailureReason.GeneralFailure:
                    disconnectionReason = DisconnectReason.ServerUnreachable;
                    Metric.Emit(Operation.DCV_CONNECT, MetricResult.Failed, KeyValuePair.Create(Dimension.ErrorCode, ErrorCode.FAILED_DCV_CONNECTION_GENERAL_ERROR.ToString()));
                    break;
                default:
                    disconnectionReason = DisconnectReason.ProtocolError;
                    Metric.Emit(Operation.DCV_CONNECT, MetricResult.Failed, KeyValuePair.Create(Dimension.ErrorCode, ErrorCode.FAILED_DCV_CONNECTION_ERROR_EXCEPTION_OCCURRED.ToString()));
                    break;
            }

            var disconnectionReasonString  = result.ConnectionFailureReason.ToString();
            // The disconnect metric uses the library's failure code unless the topology override
            // replaces it.
            disconnectReasonCode = (long)result.ConnectionFailureReason;

            if (_failedTopologyMap)
            {
                disconnectionReason = DisconnectReason.TopologyMismatch;
                disconnectReasonCode = (long)DisconnectReason.TopologyMismatch;
                disconnectionReasonString = "Mismatched local and remote display layout.";
            }

            _windowManager.CloseInSession(disconnectionReason, disconnectionReasonString);
            State = ProtocolState.Closed;
            Metric.EmitDisconnectMetric(disconnectReasonCode, GetDcvClientVersion(), Protocols.DCV);
        }

        /// <summary>
        /// The connection is stored before handlers are attached, and reconnect info is applied
        /// before the gateway token refresher and handlers are created. The topology request is
        /// queued to the UI thread last, right after the reconnect overlay is removed. A timezone
        /// status of MismatchForEnabled is overwritten with Enabled.
        /// </summary>
        private void OnSuccessfulConnection(DcvConnectResult result)
        {
            Log.Info("Connected to DCV WorkSpace");
            MetricTracker.Start();

            _currentConnection = result.Connection;
            _settingsInteractor.ResetInSessionPermissions();

            if (_currentConnection.Info.TimezoneRedirectionFeatureStatus == TimezoneRedirectionFeatureStatus.MismatchForEnabled)
            {
                _currentConnection.Info.TimezoneRedirectionFeatureStatus = TimezoneRedirectionFeatureStatus.Enabled;
            }

            ApplyReconnectInfo(_currentConnection.Info.ServerExtensionData);

            State = ProtocolState.Running;

            _gwTokenRefresher?.Dispose();
            _gwTokenRefresher = new WAdapter.TokenRefresher(_currentConnection, _connectionConfiguration);

            SetupHandles();

            // Reports the initial latency, or 0 when statistics are not yet available.
            OnRTTUpdated((int)(_currentConnection?.Info?.Statistic?.Latency ?? 0));

            _windowManager.ExecuteOnMainThread(() => {
                _windowManager.EndReconnectSession();
                ((ITopologyUpdateProtocolAdapter)this).RequestTopology();

            });
        }

        /// <summary>
        /// Reads reconnect settings from the server's JSON extension data. When reconnectInfo is
        /// present, the limit first drops to 0 and is raised only when reconnectEnabled is true and
        /// reconnectTimeout is given, so enabled without a timeout still turns auto reconnect off.
        /// A reconnectToken replaces the token provider's authentication token for later
        /// reconnects.
        /// </summary>
        private void ApplyReconnectInfo(string serverExtensionData)
        {
            if (string.IsNullOrEmpty(serverExtensionData))
            {
                Log.Info("Server extension data is null or empty");
                return;
            }

            dynamic jsonData = JsonConvert.DeserializeObject(serverExtensionData);

            if (jsonData == null) {
                Log.Info("Deserialized server extension data is null");
                return;
            }

            if (!jsonData.ContainsKey("reconnectInfo"))
            {
                Log.Info("Server extension data does not contain reconnect info");
                return;
            }

            AutoReconnectLimit = 0;
            dynamic reconnectInfo = jsonData.GetValue("reconnectInfo");
            if (reconnectInfo.ContainsKey("reconnectEnabled") && reconnectInfo.GetValue("reconnectEnabled").ToObject<bool>())
            {
                if (reconnectInfo.ContainsKey("reconnectTimeout"))
                {
                    // Converts seconds into attempts: a timeout of 600 gives 600 * 1000 / 5000 + 1
                    // = 121 attempts, with integer division dropping any remainder.
                    AutoReconnectLimit = (reconnectInfo.GetValue("reconnectTimeout").ToObject<int>() * 1000) / AutoReconnectDelayMs + 1;
                }

                if (reconnectInfo.ContainsKey("reconnectToken"))
                {
                    // Writes into _wsTokenProvider, which the connect paths create before a
                    // connection can succeed.
                    _wsTokenProvider.AuthenticationToken = reconnectInfo.GetValue("reconnectToken").ToObject<string>();
                }
            }
        }

        /// <summary>
        /// Connection configuration differs depending on the protocol.
        ///
        /// Since DCV library cannot distinguish "bad password" errors from non-retriable errors, we set
        /// this value manually here to workaround a possible 2FA retry. If there is any other situation where we need
        /// to retry for other reasons, the ConnectionBlockRetryAttempts must by set explicitly.
        /// </summary>
        private DcvConfiguration GetDcvConfiguration(ExtendedDCVEndpoint extendedDCVEndpoint = null)
        {
            // Broker values are the defaults: host and port follow the preferred transport, using
            // the TCP gateway for Tcp and the QUIC gateway otherwise. An extended endpoint
            // overrides host, port, web port, transport, gateway token and routing path.
            var transportType = BrokerResource.DCVTransportType;
            var hostname = (transportType == DcvTransportType.Tcp) ? BrokerResource.DcvTcpGatewayHost : BrokerResource.DcvQuicGatewayHost;
            var port = (transportType == DcvTransportType.Tcp) ? BrokerResource.TcpPort.Value : BrokerResource.QuicPort.Value;
            var tcpPort = BrokerResource.TcpPort.Value;
            var clientExtensionData = BrokerResource.GatewayToken;
            var webPath = BrokerResource.DCVTcpGatewayPath;
            if (extendedDCVEndpoint is not null)
            {
                hostname = extendedDCVEndpoint.hostname;
                port = extendedDCVEndpoint.port;
                // A tcpPort that does not parse as a ushort falls back to the endpoint's main
                // port.
                tcpPort = ushort.TryParse(extendedDCVEndpoint.tcpPort, out var tp) ? tp : extendedDCVEndpoint.port;
                transportType = extendedDCVEndpoint.transport.ToUpper(CultureInfo.InvariantCulture) == DcvGatewayType.Tcp.ToString() ? DcvTransportType.Tcp : DcvTransportType.Quic;
                clientExtensionData = extendedDCVEndpoint.gatewayAuthToken;
                // Trailing slashes are trimmed, so a routing path of "/route/" becomes "/route",
                // and a missing path becomes empty.
                webPath = extendedDCVEndpoint.additionalEndpointAttributes?.routingPath?.TrimEnd('/') ?? "";
            }

            var dcvConnectionConfig = new DcvConfiguration(hostname, port, tcpPort, GetProxyFromBrokerResource(extendedDCVEndpoint), webPath);

            dcvConnectionConfig.WebUrlPath = webPath;

            // QuicReliable pins the QUIC ALPN version to QUICv1. Auto, Point2Point and any
            // unlisted value use QUIC without setting ALPN versions, and only Tcp selects
            // WebSocket.
            switch (transportType)
            {
                case DcvTransportType.QuicReliable: // Start with preferred type will connect with Quic (reliable) directly
                    Log.Info("Connecting WorkSpace using QUIC reliable transport type");
                    dcvConnectionConfig.Transport = TransportType.Quic;
                    dcvConnectionConfig.EnabledQuicAlpnVersions = QuicAlpnVersions.QUICv1;
                    break;
                case DcvTransportType.Auto: // Start with auto type will connect with Quic (unreliable) first
                case DcvTransportType.Point2Point:
                    Log.Info("Connecting WorkSpace using QUIC unreliable transport type");
                    dcvConnectionConfig.Transport = TransportType.Quic;
                    break;
                case DcvTransportType.Tcp:
                    Log.Info("Connecting WorkSpace using websocket transport type");
                    dcvConnectionConfig.Transport = TransportType.WebSocket;
                    break;
                default:
                    Log.Info("Connecting WorkSpace using QUIC");
                    dcvConnectionConfig.Transport = TransportType.Quic;
                    break;
            }

            switch (BrokerResource.DCVRendererType)
            {
                case DcvRendererType.Software:
                    Log.Info("Forcing software renderer");
                    dcvConnectionConfig.RendererType = RendererType.Software;
                    break;
                case DcvRendererType.Hardware:
                    Log.Info("Forcing hardware renderer");
                    dcvConnectionConfig.RendererType = RendererType.Hardware;
                    break;
                default:
                    Log.Info("Use auto renderer");
                    dcvConnectionConfig.RendererType = RendererType.Auto;
                    break;
            }

            if (BrokerResource.DCVDecoderType == DcvDecoderType.Software)
            {
                Log.Info("Forcing software decoder");
                dcvConnectionConfig.PreferredH264DecoderType = VideoDecoderType.Software;
            }
            else
            {
                Log.Info("Using auto decoder");
                dcvConnectionConfig.PreferredH264DecoderType = VideoDecoderType.Auto;
            }
            dcvConnectionConfig.PreferredMicrophoneSource = BrokerResource.DCVMicrophoneSource;

            // WorkSpace resources pass the broker auth blob as is; other resource types send it
            // Base64-encoded from UTF-8.
            dcvConnectionConfig.AuthToken = (BrokerResource.ResourceType == DcvResourceType.WorkSpace) ?
                                             BrokerResource.AuthBlob : GetEncodedAuthTokenFromBrokerResource();

            dcvConnectionConfig.SessionID = BrokerResource.SessionId;

            dcvConnectionConfig.ClientExtensionData = clientExtensionData;

            dcvConnectionConfig.ConnectionBlockRetryAttempts = 30;

            // Assigns the shared _wsTokenProvider field as a side effect. Its component is the
            // configuration's only custom component until the data channel is added.
            _wsTokenProvider = new WAdapter.TokenProvider(dcvConnectionConfig.AuthToken);
            dcvConnectionConfig.customComponents = new[] { _wsTokenProvider.Component };
            dcvConnectionConfig.Mode = ApplicationMode.NativeWindow;
            dcvConnectionConfig.ImageScaling = new Scaling(ScalingMode.Fit);
            dcvConnectionConfig.RenderingMode = RenderingMode.Displaying;
            // Screenshot blocking in the library is off here; SetCaptureProtectionToWindows
            // applies capture protection to the windows themselves.
            dcvConnectionConfig.EnableOSScreenshotBlock = false;
            dcvConnectionConfig.RedirectSmartcards = true;
            dcvConnectionConfig.EnablePrinterRedirection = true;

            UpdateMetadata(ref dcvConnectionConfig, extendedDCVEndpoint);
            return dcvConnectionConfig;
        }

        /// <summary>
        /// Changes only the endpoint-specific settings of the existing configuration. Token,
        /// session, renderer and decoder settings and the custom components stay as the previous
        /// attempt left them.
        /// </summary>
        private void UpdateDCVConnectionConfiguration(ExtendedDCVEndpoint extendedDCVEndpoint)
        {
            _connectionConfiguration.Transport = extendedDCVEndpoint.transport.ToUpper(CultureInfo.InvariantCulture) == DcvGatewayType.Tcp.ToString() ? TransportType.WebSocket : TransportType.Quic;
            _connectionConfiguration.Host = extendedDCVEndpoint.hostname;
            _connectionConfiguration.Port = extendedDCVEndpoint.port;
            _connectionConfiguration.WebPort = ushort.TryParse(extendedDCVEndpoint.tcpPort, out var parsedPort) ? parsedPort : extendedDCVEndpoint.port;
            _connectionConfiguration.WebUrlPath = extendedDCVEndpoint.additionalEndpointAttributes?.routingPath?.TrimEnd('/') ?? "";
            _connectionConfiguration.ClientExtensionData = extendedDCVEndpoint.gatewayAuthToken;
            _connectionConfiguration.Proxy = GetProxyFromBrokerResource(extendedDCVEndpoint);
            UpdateMetadata(ref _connectionConfiguration, extendedDCVEndpoint);
        }

        /// <summary>
        /// Replaces the metadata dictionary on every call, so no keys from a previous endpoint
        /// remain. Transport is written as TCP or QUIC, and gateway type and IP version are added
        /// only for extended endpoints.
        /// </summary>
        private void UpdateMetadata(ref DcvConfiguration dcvConf, ExtendedDCVEndpoint extendedDCVEndpoint)
        {
            dcvConf.ConnectionMetadata = new Dictionary<string, string>();
            dcvConf.ConnectionMetadata.Add("hostname", dcvConf.Host);
            dcvConf.ConnectionMetadata.Add("port", dcvConf.Port.ToString());
            switch (dcvConf.Transport)
            {
                case TransportType.WebSocket:
                    dcvConf.ConnectionMetadata.Add("transport", "TCP");
                    break;
                case TransportType.Quic:
                    dcvConf.ConnectionMetadata.Add("transport", "QUIC");
                    break;
            }

            if (extendedDCVEndpoint is not null)
            {
                dcvConf.ConnectionMetadata.Add("gatewayType", extendedDCVEndpoint.gatewayType.ToString());
                dcvConf.ConnectionMetadata.Add("ipVersion", extendedDCVEndpoint.ipVersion.ToString());
            }
        }

        /// <summary>
        /// Returns no proxy unless the broker settings enable a proxy for TCP. The system setting
        /// resolves a proxy for an https URL of the endpoint host, or of the QUIC gateway host on
        /// the legacy path. The manual setting uses the configured address and port. Any exception,
        /// such as a port that does not convert to UInt32, is logged and leaves no proxy.
        /// </summary>
        private Proxy GetProxyFromBrokerResource(ExtendedDCVEndpoint extendedEndpoint = null)
        {
            Proxy proxy = ProxyFactory.NoProxy();
            try
            {
                ProxySettings proxySettings = BrokerResource.ProxySettings;
                if (proxySettings.UseProxyForWSPTCP)
                {
                    switch (proxySettings.ProxyType)
                    {
                        case ProxyType.PROXY_TYPE_IE:
                            string endpointHost = extendedEndpoint is null ? BrokerResource.DcvQuicGatewayHost : extendedEndpoint.hostname;
                            proxy = ProxyFactory.SystemProxy(new Uri("https://" + endpointHost));
                            break;
                        case ProxyType.PROXY_TYPE_MANUAL:
                            proxy = ProxyFactory.HttpProxy(proxySettings.ProxyAddress,
                                                           Convert.ToUInt32(proxySettings.ProxyPort));
                            break;
                        default:
                            proxy = ProxyFactory.NoProxy();
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning($"Unable to parse proxy: {e}");
            }

            return proxy;
        }

        private string GetEncodedAuthTokenFromBrokerResource()
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(BrokerResource?.AuthBlob));
        }

        private bool NoErrorOnConnection(DcvConnectResult result)
        {
            return result.ConnectionFailureReason == ConnectionFailureReason.NoError;
        }

        private bool IsServerUnreachable(DcvConnectResult result)
        {
            return result.ConnectionFailureReason == ConnectionFailureReason.ServerUnreachable;
        }

        private bool HasTransportError(DcvConnectResult result)
        {
            return result.ConnectionFailureReason == ConnectionFailureReason.TransportError;
        }

        /// <summary>
        /// Derived from State, so it is true only from TriggerAutoReconnect until the next state
        /// change, such as OnSuccessfulConnection setting Running.
        /// </summary>
        private bool IsReconnecting()
        {
            return State == ProtocolState.Reconnecting;
        }

        /// <summary>
        /// Returns a sorted copy and leaves the input untouched. The chosen axis sorts first and
        /// the other breaks ties: sorted vertically, monitors at (0,0), (0,1080) and (1920,0) come
        /// out as (0,0), (1920,0), (0,1080).
        /// </summary>
        private List<Topology> SortTopologies(List<Topology> topologies, bool vertically)
        {
            List<Topology> sortedTopologies = new List<Topology>(topologies);

            sortedTopologies.Sort(((m1, m2) =>
            {
                var m1AxisLocation = vertically
                    ? m1.ScreenArea.Y
                    : m1.ScreenArea.X;
                var m2AxisLocation = vertically
                    ? m2.ScreenArea.Y
                    : m2.ScreenArea.X;
                var m1SecondAxisLocation = vertically
                    ? m1.ScreenArea.X
                    : m1.ScreenArea.Y;
                var m2SecondAxisLocation = vertically
                    ? m2.ScreenArea.X
                    : m2.ScreenArea.Y;

                if (m1AxisLocation < m2AxisLocation)
                {
                    return -1;
                }
                if (m1AxisLocation > m2AxisLocation)
                {
                    return 1;
                }

                if (m1SecondAxisLocation < m2SecondAxisLocation)
                {
                    return -1;
                }
                if (m1SecondAxisLocation > m2SecondAxisLocation)
                {
                    return 1;
                }
                return 0;
            }));

            return sortedTopologies;
        }

        /// <summary>
        /// Builds one probe per listed endpoint from its host:port and transport, and groups
        /// endpoints that share a probe key. Each reachable result takes the first unused endpoint
        /// of its group and removes it, so duplicates are matched one to one. The result keeps the
        /// broker's original order. A faulted probe or no reachable result returns an empty list.
        /// </summary>
        private List<ExtendedDCVEndpoint> ProbeEndpoints()
        {
            Dictionary<ProbeEndpoint, List<ExtendedDCVEndpoint>> endpointsByProbe = new Dictionary<ProbeEndpoint, List<ExtendedDCVEndpoint>>();
            List<ProbeEndpoint> probed = new List<ProbeEndpoint>();

            foreach (var endpoint in BrokerResource.ExtendedDCVEndpoints)
            {
                var transport = (endpoint.transport.ToUpper() == DcvGatewayType.Tcp.ToString()) ? TransportType.WebSocket : TransportType.Quic;
                var probeEndpoint = new ProbeEndpoint($"{endpoint.hostname}:{endpoint.port}", transport);
                probed.Add(probeEndpoint);

                if (endpointsByProbe.ContainsKey(probeEndpoint))
                {
                    endpointsByProbe[probeEndpoint].Add(endpoint);
                }
                else
                {
                    endpointsByProbe.Add(probeEndpoint, [endpoint]);
                }
            }

            var probing = DcvWpf.Dcv.ProbeEndpointsAsync(probed.ToArray(), 5_000 /* Initial timeout set to 5s */);
            // Blocks the calling thread, here Initialize, until the probe task finishes.
            Task.WaitAny(probing);

            if (probing.IsFaulted || (probing.IsCompleted && probing.Result.Length == 0))
            {
                Log.Warning("No endpoints are reachable. A connection may not be able to be established.");
                return [];
            }

            var reachableEndpoints = new List<ExtendedDCVEndpoint>();
            foreach(var reachable in probing.Result.ToList())
            {
                var sentEndpoint = endpointsByProbe.ContainsKey(reachable) ? endpointsByProbe[reachable].FirstOrDefault() : null;
                if (sentEndpoint == null)
                {
                    Log.Warning("Probe {Target}:{Transport} does not exist in the client list", reachable.Target, reachable.Transport);
                    continue;
                }

                reachableEndpoints.Add(sentEndpoint);
                endpointsByProbe[reachable].Remove(sentEndpoint);
            }

            Log.Debug("Reachable endpoints after probing:");
            foreach (var endpoint in reachableEndpoints)
            {
                Log.Debug("{endpoint}", endpoint.ToString());
            }

            return [.. BrokerResource.ExtendedDCVEndpoints.Where(e => reachableEndpoints.Contains(e))];
        }

        /// <summary>
        /// Shifts all monitors so the smallest X and smallest Y become 0, keeping sizes and primary
        /// flags. For example, monitors at (-1920, 0) and (0, -200) have minimums -1920 and -200
        /// and become (0, 200) and (1920, 0). The results are new Topology objects in input order.
        /// </summary>
        List<Topology> ITopologyUpdateProtocolAdapter.AdjustScreenLocationsBasedOnProtocol(List<Topology> topologies)
        {
            // Sort by vertical axis first
            List<Topology> verticalTopologies = SortTopologies(topologies, true);
            // Only sort by x position should do horizontal layouts
            List<Topology> horizontalTopologies = SortTopologies(topologies, false);

            List<Topology> offsetTopologies = new List<Topology>();

            // The first element of each sorted list holds the smallest coordinate on that axis.
            int minimumX = horizontalTopologies[0].ScreenArea.X;
            int minimumY = verticalTopologies[0].ScreenArea.Y;

            // dcv has bug where if monitors touch a corner and do not fully
            // share an edge it will not detect a connection causing display issues
            // this patch is to handle protocol bugs in the gap pixel
            // for example 1920 screen , gap pixel = 970 , protocol will incorrectly
            // assume separation between left and right because 1920 > 970.
            // this fix manually shifts the coordinates to be 0,0 based
            Log.Debug($"Shifting coordinates in X plane by {minimumX} and Y plane by {minimumY} to eliminate " +
                $"negative coordinates.");

            for (var i = 0; i < topologies.Count; i++)
            {
                var newX = topologies[i].ScreenArea.X - minimumX;
                var newY = topologies[i].ScreenArea.Y - minimumY;
                Log.Debug($"Shifting coordinates for {topologies[i]} new coordinates are X: {newX}, Y: {newY}");
                Topology offsetTopology = new Topology(topologies[i]);
                Rectangle newArea = new Rectangle(newX, newY,
                    topologies[i].ScreenArea.Width, topologies[i].ScreenArea.Height);
                offsetTopology.ScreenArea = newArea;
                offsetTopology.IsPrimary = topologies[i].IsPrimary;

                offsetTopologies.Add(offsetTopology);
            }

            return offsetTopologies;
        }

        /// <summary>
        /// Also called by ConnectionLayoutChanged once the rendering containers are synced.
        /// </summary>
        public void OnTopologyChanged()
        {
            // After changing the layout, the disabled capture protection should be enabled again.
            // If protection is saved, client will render black screens.
            SetCaptureProtectionToWindows(true);
        }

        /// <summary>
        /// Sends the local window layout to the server as monitors named by their index. It needs
        /// an existing, connected session. State drops from Streaming to WaitingForNewLayout, or
        /// otherwise becomes Running, until ConnectionLayoutChanged or a Started status brings it
        /// back. With no local displays the session is closed, and the server's answer arrives
        /// through the CurrentLayout change handler.
        /// </summary>
        void ITopologyUpdateProtocolAdapter.RequestTopology()
        {
            if (_currentConnection == null)
            {
                Log.Debug("DCV Connection is not present. Cannot request topology.");
                return;
            }

            if (!_currentConnection.IsConnected)
            {
                Log.Debug("DCV Connection is not established yet. Cannot request topology.");
                return;
            }

            State = State == ProtocolState.Streaming ?
                        ProtocolState.WaitingForNewLayout :
                        ProtocolState.Running;
            List<Topology> protocolTopologies = _windowManager.GetProtocolTopologies();

            if (protocolTopologies == null || protocolTopologies.Count == 0)
            {
                Log.Debug($"DCV Connection could not be established as there are no local displays. Cannot connect.");
                _windowManager.CloseInSession(DisconnectReason.WindowLayoutParseError, "No local displays found");
                State = ProtocolState.Closed;
                Metric.EmitDisconnectMetric((long)DisconnectReason.WindowLayoutParseError, GetDcvClientVersion(), Protocols.DCV);

                return;
            }

            List<DcvWpf.Monitor> monitors = new List<DcvWpf.Monitor>();

            for (var i = 0; i < protocolTopologies.Count; i++)
            {
                Topology topology = protocolTopologies[i];

                Monitor monitor = new Monitor(i.ToString(),
                                            (uint)topology.ScreenArea.Width,
                                            (uint)topology.ScreenArea.Height,
                                            (uint)topology.ScreenArea.X,
                                            (uint)topology.ScreenArea.Y,
                                            topology.IsPrimary);
                monitors.Add(monitor);
            }

            // High-DPI streaming shows remote pixels at real size; otherwise images are fitted to
            // the window.
            var imageScaling = _windowManager.IsHighDpiStreamingMode()
                ? new Scaling(ScalingMode.Real)
                : new Scaling(ScalingMode.Fit);
            _currentConnection.Display.ImageScaling = imageScaling;
            Log.Debug($"Set scaling to {imageScaling.Mode}");

            // Not awaited; the outcome is seen only through the layout change handler.
            _currentConnection.Display.RequestNewLayoutAsync(new MonitorsLayout(monitors.ToArray()));
        }

        /// <summary>
        /// Do not call this method unless a session is ready to handle file operations.
        /// </summary>
        public IFileStorageComponent GetFileStorageComponent()
        {
            // File storage is handed out only while streaming; any other state gives null.
            if (State != ProtocolState.Streaming)
            {
                return null;
            }
            return _currentConnection.FileStorage;
        }

        /// <summary>
        /// Do not call this method unless a session is ready to handle file operations.
        /// </summary>
        public NotificationManager GetNotificationManager()
        {
            if (State != ProtocolState.Streaming)
            {
                return null;
            }

            // Created once with the connection current at that moment and reused afterwards.
            if (_notificationManager == null)
            {
                _notificationManager = new NotificationManager(_currentConnection);
            }

            return _notificationManager;
        }

        /// <summary>
        /// Runs on every Started status. It sets the FileTransfer permission from current
        /// availability, swaps the previous handler for a new one, and keeps the permission in step
        /// with IsFileStorageAvailable changes. Once the connection is gone, any change event turns
        /// the permission off.
        /// </summary>
        private void SetFileStoragePermissionAndSubscribeToChanges()
        {
            if (_currentConnection == null)
            {
                return;
            }

            _settingsInteractor.SetInSessionPermission(
                InSessionPermission.FileTransfer,
                _currentConnection.FileStorage.IsFileStorageAvailable);

            _currentConnection.FileStorage.PropertyChanged -= _fileStoragePropertyChanged;
            _fileStoragePropertyChanged = (s, e) =>
            {
                if (_currentConnection == null) // Already disconnected
                {
                    _settingsInteractor.SetInSessionPermission(InSessionPermission.FileTransfer, false);
                    return;
                }

                if (e.PropertyName == nameof(IFileStorageComponent.IsFileStorageAvailable))
                {
                    _settingsInteractor.SetInSessionPermission(
                        InSessionPermission.FileTransfer,
                        _currentConnection.FileStorage.IsFileStorageAvailable);
                }
            };
            _currentConnection.FileStorage.PropertyChanged += _fileStoragePropertyChanged;
        }

        /// <summary>
        /// Both session checks report the connect-to-first-frame duration, or 0 without statistics,
        /// and return true in both Streaming and WaitingForNewLayout.
        /// </summary>
        bool ISessionMetricsAdapter.IsSsigCompleted(out long latency)
        {
            latency = _currentConnection?.Info?.Statistic?.ConnectToFirstFrameDuration ?? 0;
            return State is ProtocolState.Streaming or ProtocolState.WaitingForNewLayout;
        }

        bool ISessionMetricsAdapter.IsStreaming(out long latency)
        {
            latency = _currentConnection?.Info?.Statistic?.ConnectToFirstFrameDuration ?? 0;
            return State is ProtocolState.Streaming or ProtocolState.WaitingForNewLayout;
        }

        private void OnRTTUpdated(int rtt)
        {
            RTTUpdated?.Invoke(this, rtt);
        }

        /// <summary>
        /// Polling this also raises RTTUpdated with the same value, cast to int.
        /// </summary>
        long ISessionMetricsAdapter.RoundTripTimeLatency()
        {
            long rtt = _currentConnection?.Info?.Statistic?.Latency ?? 0;
            OnRTTUpdated((int)rtt);
            return rtt;
        }

        /// <summary>
        /// Reads metricHelper, whose LatestTopology ConnectionLayoutChanged updates on every
        /// reported layout.
        /// </summary>
        long ISessionMetricsAdapter.GetToplogySize()
        {
            return metricHelper.TopologiesSize;
        }

        /// <summary>
        /// Returns 0 while frame-rate statistics are unavailable.
        /// </summary>
        long ISessionMetricsAdapter.GetFPS()
        {
            long fps = 0;
            if (_currentConnection?.Info?.Statistic?.FPS != null)
                fps = _currentConnection.Info.Statistic.FPS.Value;

            return fps;
        }

        void IMouseEventProtocolAdapter.SendMouseEvent(int x, int y, Rectangle agentPerceivedRect, MouseButtonPressedState mouseButtonPressedState, MouseButtonChanged buttonChanged)
        {
            // Nothing is handling mouse events here, do nothing
            return;
        }

        void IMouseEventProtocolAdapter.SendMouseMoveEvent(int x, int y, Rectangle agentPerceivedRect, MouseButtonPressedState mouseButtonPressedState)
        {
            // Nothing is handling mouse events here, do nothing
            return;
        }

        void IKeyboardEventProtocolAdapter.ScanCodeDown(uint scancode, bool isExtended)
        {
            // Nothing is handling keyboard events here, do nothing
            return;
        }

        void IKeyboardEventProtocolAdapter.ScanCodeUp(uint scancode, bool isExtended)
        {
            // Nothing is handling keyboard events here, do nothing
            return;
        }

        /// <summary>
        /// Reports success without changing anything.
        /// </summary>
        bool IKeyboardEventProtocolAdapter.SetKeyboardLanguage(string language)
        {
            return true;
        }

        void IKeyboardEventProtocolAdapter.UnicodeDown(char unicodeCharacter)
        {
            // Nothing is handling keyboard events here, do nothing
            return;
        }

        void IKeyboardEventProtocolAdapter.UnicodeUp(char unicodeCharacter)
        {
            // Nothing is handling keyboard events here, do nothing
            return;
        }

        void IKeyboardEventProtocolAdapter.VirtualKeyCodeDown(int keycode)
        {
            // Nothing is handling keyboard events here, do nothing
            return;
        }

        void IKeyboardEventProtocolAdapter.VirtualKeyCodeUp(int keycode)
        {
            // Nothing is handling keyboard events here, do nothing
            return;
        }

        void IKeyboardLockKeySyncAdapter.SetKeyboardStateUpdatedCallback(Action<LockKeyStates> action)
        {
            // Nothing is handling keyboard events here, do nothing
            return;
        }

        void IKeyboardLockKeySyncAdapter.SyncLockKeys(LockKeyStates newLockKeyStates, LockKeyStates existingLockKeyStates)
        {
            // Nothing is handling keyboard events here, do nothing
            return;
        }

        /// <summary>
        /// Shared between ConnectionLayoutChanged, which stores the latest topology, and
        /// GetToplogySize.
        /// </summary>
        private ProtocolMetricsCalculator metricHelper = new ProtocolMetricsCalculator();
        private readonly ISettingsInteractor _settingsInteractor;
        private readonly ISessionManager _sessionManager;

        /// <summary>
        /// Win32 imports: SetWindowDisplayAffinity returns 0 on failure, and GetLastError supplies
        /// the code logged in that case.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            internal static extern uint SetWindowDisplayAffinity(IntPtr hwnd, uint affinity);

            [DllImport("kernel32.dll")]
            internal static extern uint GetLastError();
        }

        
    }

    
}
