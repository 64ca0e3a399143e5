using System.Security;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction;

namespace WorkSpacesClient.Common.Entity
{
    /// <summary>The signed-in session of the current registration, with what sign-in cached for a reconnect.</summary>
    public class Session
    {
        public RegistrationCode RegistrationCode { get; set; }

        public string CachedUsername { get; set; }

        public SecureString CachedPassword { get; set; }

        public string CachedAuthCode { get; set; }

        /// <summary>How the user signed in to this session.</summary>
        public LoginType LoginType { get; set; }

        public LoginType SessionLoginType() => LoginType;

        /// <summary>The DCV endpoint the session streams through, once connected.</summary>
        public ExtendedDCVEndpoint DcvConnectionEndpoint { get; set; }
    }
}
