/*
 * Builds an in-session for each remote display protocol. It resolves the protocol adapter from the
 * Autofac scope, attaches a metric tracker, registers the adapter with the protocol manager,
 * creates handlers over the adapter, and hands those handlers to the window manager to start the
 * session. The three Highlander entry points differ only in the resource they give the adapter.
 * Two of them take the normal path, and the auto-reconnect one takes the window manager's
 * reconnect path; all three share CreateHandlersAndSetupInSession. PCoIP runs the same steps
 * inline with scan-code keyboard input. DCV wires only a topology handler and passes null for the
 * keyboard handler, the mouse handler and the blocker.
 */
using Autofac;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.InSession.Plugins.Display;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.Monitoring;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Windows.InSession.Highlander;
using WorkSpacesClient.Windows.InSession.Keyboard;
using WorkSpacesClient.Windows.InSession.Mouse;
using WorkSpacesClient.Windows.WindowManager;

namespace WorkSpacesClient.Windows.InSession
{
    public class WindowsSessionFactory : ISessionFactory
    {
        private readonly ILifetimeScope _lifetimeScope;
        private readonly IWpfWindowManager _windowManager;
        private readonly ProtocolManager _protocolManager;
        private readonly IMainThread _mainThread;
        private readonly FocusEvent _focusEvent;

        public WindowsSessionFactory(ILifetimeScope lifetimeScope,
            IWpfWindowManager windowManager,
            ProtocolManager protocolManager,
            IMainThread mainThread,
            FocusEvent focusEvent)
        {
            _lifetimeScope = lifetimeScope;
            _windowManager = windowManager;
            _protocolManager = protocolManager;
            _mainThread = mainThread;
            _focusEvent = focusEvent;
            // Gives the window manager a reference to this factory as soon as the factory is
            // constructed, before any session exists.
            _windowManager.SetSessionFactory(this);
        }

        public void ConstructHighlanderSession(PreparedHighlanderResource resource)
        {
            Log.Debug("Construct Highlander Session started.");

            // The marker spans adapter resolution and session setup; each entry point uses its own
            // marker name.
            using (new PerformanceMarker("Highlander_ConstructSession_Resource"))
            {
                var protocolAdapter = _lifetimeScope.Resolve<WindowsHighlanderProtocolAdapter>();
                protocolAdapter.SetResource(resource);

                // No flag is passed, so the normal SetupInSession path is taken.
                CreateHandlersAndSetupInSession(protocolAdapter);
            }

            Log.Debug("Construct Highlander Session succeeded.");
        }

        public void ConstructHighlanderSessionForAutoReconnect(PreparedHighlanderResource resource)
        {
            Log.Debug("Construct Highlander Session for auto-reconnect started.");

            using (new PerformanceMarker("Highlander_ConstructSession_Resource_For_AutoReconnect"))
            {
                var protocolAdapter = _lifetimeScope.Resolve<WindowsHighlanderProtocolAdapter>();
                protocolAdapter.SetResource(resource);

                // Passing true routes the start through SetupInsessionForAutoReconnect instead of
                // SetupInSession.
                CreateHandlersAndSetupInSession(protocolAdapter, true);
            }

            Log.Debug("Construct Highlander Session for auto-reconnect succeeded.");
        }

        public void ConstructHighlanderSession(HighlanderResourceSummary resource)
        {
            Log.Debug("Construct Highlander Session started.");

            using (new PerformanceMarker("Highlander_ConstructSession_Summary"))
            {
                var protocolAdapter = _lifetimeScope.Resolve<WindowsHighlanderProtocolAdapter>();
                protocolAdapter.SetResource(resource);

                CreateHandlersAndSetupInSession(protocolAdapter);
            }

            Log.Debug("Construct Highlander Session succeeded.");
        }

        /// <summary>
        /// No resource is set here; the adapter is used with whatever state it has after
        /// resolution.
        /// </summary>
        public void ConstructHighlanderSession()
        {
            Log.Debug("Construct Highlander Session started.");

            using (new PerformanceMarker("Highlander_ConstructSession"))
            {
                var protocolAdapter = _lifetimeScope.Resolve<WindowsHighlanderProtocolAdapter>();
                CreateHandlersAndSetupInSession(protocolAdapter);
            }

            Log.Debug("Construct Highlander Session succeeded.");
        }

        /// <summary>
        /// The tracker is attached before SetProtocol, so the adapter already has it when the
        /// protocol manager receives it. Every handler is then built over that same adapter before
        /// the window manager starts the session.
        /// </summary>
        private void CreateHandlersAndSetupInSession(WindowsHighlanderProtocolAdapter protocolAdapter, bool autoReconnectScenario = false)
        {
            // Create metric tracker.
            SetupInSessionMetricsTracker(protocolAdapter);

            // Setup protocol manager.
            _protocolManager.SetProtocol(protocolAdapter);

            // Highlander uses key-code input and always reports a Windows host OS, unlike PCoIP,
            // which uses scan codes and the OS type from its resource.
            var keyboardHandler = new WindowsKeyboardSyncHandler(new WindowsKeyCodeKeyboardHandler(protocolAdapter),
                                                                 protocolAdapter, _mainThread, _focusEvent, _windowManager, WorkspaceHostOS.Windows);

            // Create mouse handler.
            var mouseHandler = new WindowsMouseEventHandler(protocolAdapter);

            // Create monitor layout handler.
            var topologyChangedHandler = new TopologyChangedHandler(_windowManager, protocolAdapter);

            // The blocker wraps the keyboard handler, so it has to be created after it.
            var keyboardBlocker = new WindowsKeyboardBlocker(keyboardHandler, _focusEvent);

            // The flag picks which of the window manager's two setup methods receives the same
            // four handlers.
            if (autoReconnectScenario)
            {
                // Start the in-session.
                _windowManager.SetupInsessionForAutoReconnect(keyboardHandler, mouseHandler, topologyChangedHandler, keyboardBlocker);
            }
            else
            {
                // Start the in-session.
                _windowManager.SetupInSession(keyboardHandler, mouseHandler, topologyChangedHandler, keyboardBlocker);
            }
        }

        private void SetupInSessionMetricsTracker(WindowsHighlanderProtocolAdapter protocolAdapter)
        {
            // The Highlander tracker is created directly and gets no performance counter, unlike
            // the trackers for PCoIP and DCV, which are resolved from the scope.
            var metricTracker = new InSessionMetricTracker();
            metricTracker.SetAdapter(protocolAdapter);
            protocolAdapter.SetMetricsTracker(metricTracker);
        }

        public void ConstructPcoipSession(PreparedResource resource)
        {
            Log.Debug("Construct Pcoip Session started.");

            using (new PerformanceMarker("ConstructPcoipSession"))
            {
                var protocolAdapter = _lifetimeScope.Resolve<Pcoip.WindowsPcoipProtocolAdapter>();
                protocolAdapter.SetResource(resource);

                // Create the metric tracker.
                var metricTracker = _lifetimeScope.Resolve<IInSessionMetricTracker>();
                metricTracker.SetAdapter(protocolAdapter);

                // Add performace counters
                metricTracker.SetPerformaceCounter(_lifetimeScope.Resolve<IPerformanceCounter>());

                protocolAdapter.SetMetricsTracker(metricTracker);

                // Setup the protocol.
                _protocolManager.SetProtocol(protocolAdapter);

                // PCoIP sends scan codes and takes the host OS from the resource rather than
                // assuming Windows.
                var keyboardHandler = new WindowsKeyboardSyncHandler(new WindowsScanCodeKeyboardHandler(protocolAdapter),
                                                                     protocolAdapter, _mainThread, _focusEvent, _windowManager, resource.OsType);

                // Create the mouse handler.
                var mouseHandler = new WindowsMouseEventHandler(protocolAdapter);

                // Create the monitor layout handler.
                var topologyChangedHandler = new TopologyChangedHandler(_windowManager, protocolAdapter);
                var keyboardBlocker = new WindowsKeyboardBlocker(keyboardHandler, _focusEvent);

                // Start the in-session.
                _windowManager.SetupInSession(keyboardHandler, mouseHandler, topologyChangedHandler, keyboardBlocker);
            }

            Log.Debug("Construct Pcoip Session succeeded.");
        }

        public void ConstructDcvSession(PreparedDcvResource dcvResource)
        {
            Log.Debug("Construct DCV Session started.");

            using (new PerformanceMarker("ConstructDcvSession"))
            {
                var protocolAdapter = _lifetimeScope.Resolve<Dcv.WindowsDcvProtocolAdapter>();
                // The DCV adapter takes its resource and tracker through properties instead of
                // setter methods.
                protocolAdapter.BrokerResource = dcvResource;

                // Create the metric tracker.
                var metricTracker = _lifetimeScope.Resolve<IInSessionMetricTracker>();
                metricTracker.SetAdapter(protocolAdapter);

                // Add performace counters
                metricTracker.SetPerformaceCounter(_lifetimeScope.Resolve<IPerformanceCounter>());

                protocolAdapter.MetricTracker = metricTracker;

                // Setup the protocol.
                _protocolManager.SetProtocol(protocolAdapter);

                // Create the monitor layout handler.
                var topologyChangedHandler = new TopologyChangedHandler(_windowManager, protocolAdapter);

                // Start the in-session.
                _windowManager.SetupInSession(null, null, topologyChangedHandler, null);
            }

            Log.Debug("Construct DCV Session succeeded.");
        }

        public void ConstructDcvSession(DcvResourceSummary dcvResourceSummary)
        {
            // Adapts a resource summary into a prepared resource. The summary's single host and
            // port serve as both the TCP and the QUIC gateway, and the resource type is always set
            // to WorkSpace.
            ConstructDcvSession(new PreparedDcvResource
            {
                SessionId = dcvResourceSummary.SessionId,
                AuthBlob = dcvResourceSummary.AuthToken,
                ResourceType = WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction.DcvResourceType.WorkSpace,
                DcvTcpGatewayHost = dcvResourceSummary.Host,
                DcvQuicGatewayHost = dcvResourceSummary.Host,
                TcpPort = dcvResourceSummary.Port,
                QuicPort = dcvResourceSummary.Port,
            });
        }
    }
}
