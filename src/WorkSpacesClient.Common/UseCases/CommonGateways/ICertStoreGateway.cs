using System.Security.Cryptography.X509Certificates;

namespace WorkSpacesClient.Common.UseCases.CommonGateways
{
    public interface ICertStoreGateway
    {
        /// <summary>The user's certificates with a private key that are valid now: the candidates for device authentication.</summary>
        IEnumerable<X509Certificate2> GetDeviceCertificates();
    }
}
