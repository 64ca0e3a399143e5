// Stand-in for the DCV streaming client SDK for WPF (DcvWpf): how a connection reaches its gateway.
namespace DcvWpf
{
    internal enum ProxyKind
    {
        None,
        System,
        Http
    }

    public sealed class Proxy
    {
        internal Proxy(ProxyKind kind, Uri destination, string address, uint port)
        {
            Kind = kind;
            Destination = destination;
            Address = address;
            Port = port;
        }

        internal ProxyKind Kind { get; }

        internal Uri Destination { get; }

        internal string Address { get; }

        internal uint Port { get; }

        public override string ToString() => Kind switch
        {
            ProxyKind.System => $"system proxy for {Destination}",
            ProxyKind.Http => $"http proxy {Address}:{Port}",
            _ => "no proxy"
        };
    }

    public static class ProxyFactory
    {
        public static Proxy NoProxy() => new Proxy(ProxyKind.None, null, null, 0);

        public static Proxy SystemProxy(Uri destination) => new Proxy(ProxyKind.System, destination, null, 0);

        public static Proxy HttpProxy(string address, uint port) => new Proxy(ProxyKind.Http, null, address, port);
    }
}
