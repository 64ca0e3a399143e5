/*
 * Lists the current user's personal-store certificates that are valid now and hold a private key.
 * The store is opened read-only and fails rather than being created when it does not exist.
 */
using System.Security.Cryptography.X509Certificates;
using WorkSpacesClient.Common.UseCases.CommonGateways;

namespace WorkSpacesClient.WindowsCommon.Infrastructure
{
    /// <summary>The certificate store the client's gateways use: the operating system's.</summary>
    public class DefaultCertStoreGateway : ICertStoreGateway
    {
        public IEnumerable<X509Certificate2> GetDeviceCertificates()
        {
            using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
            // ToList builds the result before the using disposes the store, so callers never
            // enumerate a closed store.
            return store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false)
                .Where(certificate => certificate.HasPrivateKey)
                .ToList();
        }
    }
}
