using System.Security;

namespace WorkSpacesClient.Common.UseCases.CommonGateways.Authentication
{
    /// <summary>What the sign-in methods gathered for the broker: an auth code, or cached credentials, plus the device's certificate.</summary>
    public class BrokerAuthenticateRequestDto
    {
        public string RegistrationCode { get; set; }

        public string AuthCode { get; set; }

        public string UserName { get; set; }

        public SecureString Password { get; set; }

        public SecureString SmartCardPin { get; set; }

        /// <summary>The smart card's certificate (DER) the sign-in page asked for, if any.</summary>
        public byte[] SmartCardCertificate { get; set; }

        /// <summary>The device certificates (DER) the device method found.</summary>
        public List<byte[]> DeviceCertificates { get; set; }
    }
}
