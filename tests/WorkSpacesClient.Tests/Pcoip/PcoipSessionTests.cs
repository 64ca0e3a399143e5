/*
 * Drives the PCoIP client core through PcoipCoreWrapper. The constructor initializes the core and
 * registers callbacks that map each host event with the adapter's own mappers and queue it, and
 * Dispose exits the core. Tests connect to a loopback host and take events in the order raised
 * with Next<T>, which fails if none arrives within five seconds or if the next event has another
 * type. The collection keeps these tests from running side by side, since every wrapper call is
 * static.
 */
using System.Collections.Concurrent;
using System.Drawing;

using System.Runtime.InteropServices;
using InSession.Pcoip;
using InSession.WSE;
using WorkSpacesClient.Binding.Windows.PCoIP;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;
using WorkSpacesClient.Windows.InSession;
using WorkSpacesClient.Windows.InSession.Pcoip;
using Xunit;
using Point = System.Drawing.Point;

namespace WorkSpacesClient.Tests.Pcoip
{
    // The adapter's window manager (IWpfWindowManager) carries WPF types, so no window manager can be made here and the
    // adapter's Initialize cannot run: the host's callbacks are received here as the adapter receives them and read
    // through the adapter's own mappers; the adapter is driven where it needs no window manager (input, stats).
    [Collection("PcoipCore")]
    public sealed class PcoipSessionTests : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Callbacks add mapped events and the test thread takes them in arrival order. A take
        /// blocks until an add arrives, up to the Wait bound.
        /// </summary>
        private readonly BlockingCollection<object> _events = new BlockingCollection<object>();
        private readonly TestDevice _device = new TestDevice();
        /// <summary>
        /// The registered delegates are kept in fields so they stay referenced while this test
        /// instance lives and the core can still call them.
        /// </summary>
        private readonly CsCallback_pcoip_client_connection_state _connectionState;
        private readonly CsCallback_pcoip_client_display_topology _topology;
        private readonly CsCallback_pcoip_client_keyboard_state _keyboardState;
        private readonly CsCallback_pcoip_client_display_buffer_set _frame;

        public PcoipSessionTests()
        {
            // A connection state event is queued as a (state, cause) tuple, and the auth argument
            // is dropped.
            _connectionState = (state, cause, auth, arg) => _events.Add((state, cause));
            _topology = (count, pointer, arg) => _events.Add(TopologyCallbackMapper.MapPointerToTopologies(count, pointer));
            // Maps the pointer to one keyboard state type and that to LockKeyStates, the type
            // Next<LockKeyStates> expects.
            _keyboardState = (pointer, arg) => _events.Add(PcoipKeyboardStateMapper.MapFrom(PcoipKeyboardStateMapper.MapFrom(pointer)));
            _frame = (display, x, y, w, h, arg) => _events.Add((display, new Rectangle(x, y, w, h)));

            PcoipCoreWrapper.pcoip_client_init(new PcoipClientInitData { vendorToken = "" });
            PcoipCoreWrapper.pcoip_client_connection_state_callback_register(_connectionState, IntPtr.Zero);
            PcoipCoreWrapper.pcoip_client_display_topology_callback_register(_topology, IntPtr.Zero);
            PcoipCoreWrapper.pcoip_client_keyboard_state_callback_register(_keyboardState, IntPtr.Zero);
        }

        public void Dispose()
        {
            PcoipCoreWrapper.pcoip_client_exit();
            _device.Dispose();
        }

        [Fact]
        public void ConnectRaisesConnectedAndTheHostTopologyThenTakesTheRequestedOneAndDisconnects()
        {
            // A connect raises the connected state, the lock key states and the host topology, in
            // that order, so each test takes them in that order before anything else.
            Connect("127.1.2.3");
            Assert.Equal(PCoIPClientConnectState.PCOIP_CLIENT_CONNECTED, NextState().State);
            Assert.False(Next<LockKeyStates>().CapsLock);
            var hostTopology = Assert.Single(Next<List<Topology>>());
            Assert.True(hostTopology.IsPrimary);
            Assert.Equal(Point.Empty, hostTopology.ScreenArea.Location);

            var requested = new List<Topology>
            {
                new Topology { ScreenArea = new Rectangle(0, 0, 1920, 1080), IsPrimary = true, Rotation = ScreenRotation.Landscape },
                new Topology { ScreenArea = new Rectangle(1920, 0, 1080, 1920), Rotation = ScreenRotation.Portrait },
                new Topology { ScreenArea = new Rectangle(-1280, 0, 1280, 1024), Rotation = ScreenRotation.LandscapeFlipped },
                new Topology { ScreenArea = new Rectangle(0, 1080, 768, 1024), Rotation = ScreenRotation.PortraitFlipped }
            };
            PcoipCoreWrapper.pcoip_client_display_topology_request(4, TopologyCallbackMapper.MapTopologiesToPcoip(requested), 0,
                PCoIPClientDesktopMode.PCOIP_CLIENT_DESKTOP_MODE_MULTIMONITOR);
            var raised = Next<List<Topology>>();
            // Area, rotation and primary flag survive the round trip through MapTopologiesToPcoip
            // and back through MapPointerToTopologies.
            Assert.Equal(requested.Select(t => (t.ScreenArea, t.Rotation, t.IsPrimary)), raised.Select(t => (t.ScreenArea, t.Rotation, t.IsPrimary)));

            PcoipCoreWrapper.pcoip_client_disconnect();
            Assert.Equal((PCoIPClientConnectState.PCOIP_CLIENT_DISCONNECTED, DisconnectReason.UserRequested), NextState());
        }

        [Fact]
        public void AFrameFollowsTheDisplayBufferAndTheAdapterThenReportsSsigAndStreaming()
        {
            var adapter = NewAdapter();
            Assert.False(adapter.IsSsigCompleted(out _));
            Assert.False(adapter.IsStreaming(out _));

            Connect("127.1.2.3");
            NextState();
            Next<LockKeyStates>();
            var area = Assert.Single(Next<List<Topology>>()).ScreenArea;
            // The buffer holds four bytes per pixel, so a 1920 by 1080 display takes 1920 × 1080 ×
            // 4 = 8,294,400 bytes.
            var buffer = Marshal.AllocHGlobal(area.Width * area.Height * 4);
            try
            {
                PcoipCoreWrapper.pcoip_client_display_buffer_set(0, buffer, area.Width, area.Height,
                    PCoIPClientDisplayRotation.PCOIP_CLIENT_DISPLAY_ROTATION_NONE, _frame, IntPtr.Zero);

                Assert.Equal((0, new Rectangle(Point.Empty, area.Size)), Next<(int, Rectangle)>());
                // The test expects the last pixel, at offset (width × height − 1) × 4, to be
                // nonzero after the frame.
                Assert.NotEqual(0, Marshal.ReadInt32(buffer, (area.Width * area.Height - 1) * 4));
                Assert.True(adapter.IsSsigCompleted(out var ssig));
                Assert.True(adapter.IsStreaming(out var streaming));
                // The streaming time is expected to be no earlier than the SSIG time.
                Assert.InRange(streaming, ssig, long.MaxValue);
            }
            finally
            {
                // The disconnect state is awaited before the buffer is freed, so memory handed to
                // the core is released only after the session has ended.
                PcoipCoreWrapper.pcoip_client_disconnect();
                NextState();
                Marshal.FreeHGlobal(buffer);
            }
        }

        [Fact]
        public void LockKeysTheAdapterSendsComeBackAsTheWorkspaceKeyboardState()
        {
            var adapter = NewAdapter();
            Connect("127.1.2.3");
            NextState();
            Next<LockKeyStates>();
            Next<List<Topology>>();

            // 0x3A is Caps Lock in scan code set 1. A press and release raises one keyboard state
            // with Caps Lock on.
            adapter.ScanCodeDown(0x3A, false);
            adapter.ScanCodeUp(0x3A, false);
            var caps = Next<LockKeyStates>();
            Assert.True(caps.CapsLock);
            Assert.False(caps.NumLock);

            adapter.UnicodeDown('a');
            // The 'a' and scan code 0x1E presses raise no keyboard state. The next event comes
            // from 0x45, after which Num Lock is on as well.
            adapter.ScanCodeDown(0x1E, false);
            adapter.ScanCodeDown(0x45, true);
            var num = Next<LockKeyStates>();
            Assert.True(num.CapsLock && num.NumLock);
            Assert.False(num.ScrollLock || num.Kana);
            Assert.True(adapter.RoundTripTimeLatency() >= 0);
            // No further event arrives within 200 milliseconds, so only the two lock keys raised
            // keyboard states.
            Assert.False(_events.TryTake(out _, TimeSpan.FromMilliseconds(200)));
        }

        private WindowsPcoipProtocolAdapter NewAdapter()
        {
            return new WindowsPcoipProtocolAdapter(null, _device, new UsbNotificator(), new WSEClientPropertiesFactory());
        }

        private static void Connect(string ip)
        {
            PcoipCoreWrapper.pcoip_client_connect(new sPCOIP_CLIENT_TARGET { ip_addr = ip, port = "4172", session_id = "s-1" },
                new sPCOIP_CLIENT_ALT_TARGETS(), new sPCOIP_CLIENT_GATEWAY_TICKET(), 1);
        }

        private (PCoIPClientConnectState State, DisconnectReason Reason) NextState()
        {
            var (state, cause) = Next<(PCoIPClientConnectState, ePCOIP_DISCONNECT_CAUSE)>();
            return (state, cause.ToDisconnectReson());
        }

        private T Next<T>()
        {
            // IsType fails the test when the next event has another type, so callers must take
            // every event in order rather than skip to a type.
            Assert.True(_events.TryTake(out var raised, Wait), $"no {typeof(T).Name} raised");
            return Assert.IsType<T>(raised);
        }
    }
}
