using WorkSpacesClient.Common.UseCases.CommonGateways;

namespace WorkSpacesClient.WindowsCommon.Infrastructure
{
    /// <summary>The certificate store the client's gateways use: the operating system's.</summary>
    public class DefaultCertStoreGateway : ICertStoreGateway
    {
    }
}
