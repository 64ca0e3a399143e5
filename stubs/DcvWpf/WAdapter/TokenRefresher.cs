// Stand-in for the DCV WorkSpaces adapter (WAdapter): the gateway-token refresher of an open connection. The stand-in
// host issues no expiring tokens, so it refreshes nothing: it only lets go of the connection when that disconnects.
using DcvWpf;

namespace WAdapter
{
    public sealed class TokenRefresher : IDisposable
    {
        private IDcvConnection _connection;

        public TokenRefresher(IDcvConnection connection, DcvConfiguration configuration)
        {
            _connection = connection;
            _connection.Disconnected += OnDisconnected;
        }

        public void Dispose()
        {
            if (_connection == null)
            {
                return;
            }

            _connection.Disconnected -= OnDisconnected;
            _connection = null;
        }

        private void OnDisconnected(object sender, DisconnectEventArgs e) => Dispose();
    }
}
