/*
 * Connects to the in-process DCV host, starts streaming with a one-monitor layout, and tears a
 * connection down along with its local file storage folder. The collection turns off parallel
 * runs, so tests that connect never share the host.
 */
using DcvWpf;
using Xunit;

namespace WorkSpacesClient.Tests.DcvStreaming
{
    /// <summary>The in-process DCV host serves one session at a time: the tests that connect run one after another.</summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class DcvHost
    {
        public const string Name = "DCV host";

        public static IDcvConnection Connect()
        {
            // Initialize is called on every connect, before each ConnectAsync.
            Dcv.Initialize();
            // A GUID session id keeps each connection distinct.
            var configuration = new DcvConfiguration("workspace.test", 4433, 443, ProxyFactory.NoProxy(), "")
            {
                AuthToken = "{}",
                SessionID = "test-" + Guid.NewGuid().ToString("N"),
            };
            // Blocks on the connect so the helper can run from constructors.
            var result = Dcv.ConnectAsync(configuration, CancellationToken.None).GetAwaiter().GetResult();
            Assert.Equal(ConnectionFailureReason.NoError, result.ConnectionFailureReason);
            return result.Connection;
        }

        /// <summary>
        /// A single 1920x1080 primary monitor at 0,0 is requested; tests rely on this to start
        /// streaming.
        /// </summary>
        public static void StartStreaming(IDcvConnection connection) =>
            connection.Display.RequestNewLayoutAsync(new MonitorsLayout(new[] { new DcvWpf.Monitor("0", 1920, 1080, 0, 0, true) }))
                .GetAwaiter().GetResult();

        public static void Disconnect(IDcvConnection connection)
        {
            connection.DisconnectAsync().GetAwaiter().GetResult();
            // The workspace's file storage is a local folder; it is deleted so uploads do not
            // carry over to the next test.
            var root = ((LocalFileStorage)connection.FileStorage).RootFolder;
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
        }
    }
}
