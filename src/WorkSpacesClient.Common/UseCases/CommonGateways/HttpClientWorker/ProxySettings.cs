/*
 * Holds the user's proxy choice with its address and port, the port kept as text. Two flags cover
 * the WSP transport.
 */
namespace WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker
{
    public class ProxySettings
    {
        public ProxyType ProxyType { get; set; }
        public string ProxyAddress { get; set; }
        public string ProxyPort { get; set; }
        public bool UseTCPOnlyForWSP { get; set; }
        public bool UseProxyForWSPTCP { get; set; }
    }
}
