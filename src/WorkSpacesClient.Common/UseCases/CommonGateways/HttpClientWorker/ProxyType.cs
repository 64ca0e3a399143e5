namespace WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker
{
    /// <summary>
    /// The proxy the user chose. <see cref="FixedProxy"/> (WebView2) and <see cref="PROXY_TYPE_MANUAL"/> (DCV)
    /// are the custom proxy, <see cref="PROXY_TYPE_IE"/> (DCV) the system proxy, as those callers name them.
    /// </summary>
    public enum ProxyType
    {
        None,
        System,
        Custom,
        FixedProxy = Custom,
        PROXY_TYPE_IE = System,
        PROXY_TYPE_MANUAL = Custom
    }
}
