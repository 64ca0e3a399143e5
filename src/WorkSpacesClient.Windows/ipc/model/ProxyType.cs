/*
 * Proxy choice: none, the system proxy settings, or a custom proxy.
 */
namespace WorkSpacesClient.Windows.ipc.model;

public enum ProxyType
{
    NoProxy,
    SystemProxy,
    CustomProxy
}
