using WorkSpacesClient.Common.Entity;

namespace WorkSpacesClient.Common.UseCases.CommonGateways.Authentication
{
    /// <summary>The broker's answer: the signed-in user and the auth code a reconnect uses, or why it refused.</summary>
    public class BrokerAuthenticateResponseDto
    {
        public bool Success { get; set; }

        public string UserName { get; set; }

        public string AuthCode { get; set; }

        public string Region { get; set; }

        public LoginType LoginType { get; set; }

        public string ErrorMessage { get; set; }
    }
}
