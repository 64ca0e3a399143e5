// Stand-in for the DCV WorkSpaces adapter (WAdapter): keeps a connection's gateway token fresh while it is open.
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
