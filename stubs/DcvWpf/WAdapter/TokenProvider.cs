// Stand-in for the DCV WorkSpaces adapter (WAdapter): the channel that hands the session token to the workspace.
using DcvWpf;

namespace WAdapter
{
    public sealed class TokenProvider : IDisposable
    {
        private static readonly ChannelName TokenChannel = new ChannelName("wadapter", "TokenProvider");

        public TokenProvider(string token)
        {
            AuthenticationToken = token;
            Component = new CustomComponent(TokenChannel, new CustomComponentConfiguration { AutoConnect = true });
        }

        public CustomComponent Component { get; private set; }

        public string AuthenticationToken { get; set; }

        public void Dispose()
        {
            Component = null;
        }
    }
}
