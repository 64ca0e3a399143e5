// Stand-in for the sign-in service (WarpDrive pages, SSO identity provider) and the broker's authenticate call.
// The sign-in pages are the local HTML files in SignIn/: they sign the user's answer into an auth code
// (directory, user, password and, when the user signs in with their smart card, "smartcard") and finish with the
// redirect the client waits for; the broker checks that code against the users of the registration's directory,
// reports a smart-card login for a card holder who used the card (or whose request carries a card certificate or PIN)
// and hands out the auth code a reconnect uses.
using System.Security.Cryptography.X509Certificates;
using System.Text;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.UseCases.CommonGateways.Authentication;
using WorkSpacesClient.Common.Utils;

namespace WorkSpacesServices
{
    public partial class WorkSpacesServicesStandIn : IAuthenticationGateway
    {
        /// <summary>The fourth line of a sign-in page's answer when the user signed in with their smart card.</summary>
        private const string SmartCardAnswer = "smartcard";
        private readonly Dictionary<string, UserRecord> _reconnectCodes = new Dictionary<string, UserRecord>();

        public Task<SignInPageDto> GetSignInPageAsync(string registrationCode)
        {
            lock (_lock)
            {
                var registration = FindRegistration(registrationCode);
                if (registration == null)
                {
                    return Task.FromResult<SignInPageDto>(null);
                }

                var page = registration.AuthMethods.Contains("SSO", StringComparer.OrdinalIgnoreCase) ? "sso.html" : "warpdrive.html";
                var url = new Uri(Path.Combine(AppContext.BaseDirectory, "SignIn", page)).AbsoluteUri
                          + "?directory=" + Uri.EscapeDataString(registration.DirectoryId)
                          + "&org=" + Uri.EscapeDataString(registration.OrgName ?? string.Empty);
                return Task.FromResult(new SignInPageDto { Url = url, ConnectionAliasRegion = registration.ConnectionAliasRegion });
            }
        }

        public Task<BrokerAuthenticateResponseDto> AuthenticateAsync(BrokerAuthenticateRequestDto request)
        {
            lock (_lock)
            {
                var registration = FindRegistration(request.RegistrationCode);
                if (registration == null)
                {
                    return Refused("Unknown registration code.");
                }

                var user = FindUser(registration, request);
                if (user == null)
                {
                    return Refused("The user name or password is incorrect.");
                }

                // a reconnect code was handed out after the device was checked: it signs in without a new check
                if (registration.AuthMethods.Contains("Device", StringComparer.OrdinalIgnoreCase) &&
                    !_reconnectCodes.ContainsKey(request.AuthCode ?? string.Empty) &&
                    !(request.DeviceCertificates ?? new List<byte[]>()).Any(der => IsTrustedDevice(registration, der)))
                {
                    return Refused("This device is not trusted by the directory.");
                }

                var reconnectCode = Guid.NewGuid().ToString("N");
                _reconnectCodes[reconnectCode] = user;
                var cardOnThePage = DecodeAuthCode(request.AuthCode)?.ElementAtOrDefault(3) == SmartCardAnswer && !string.IsNullOrEmpty(user.SmartCardPin);
                var loginType = request.SmartCardCertificate != null || request.SmartCardPin != null || cardOnThePage ? LoginType.SmartCard
                    : registration.AuthMethods.Contains("SSO", StringComparer.OrdinalIgnoreCase) ? LoginType.Saml
                    : LoginType.Password;
                return Task.FromResult(new BrokerAuthenticateResponseDto
                {
                    Success = true, UserName = user.UserName, AuthCode = reconnectCode, Region = registration.Region, LoginType = loginType,
                });
            }
        }

        private RegistrationCodeRecord FindRegistration(string registrationCode) =>
            State.RegistrationCodes.FirstOrDefault(r => string.Equals(r.Code, registrationCode, StringComparison.OrdinalIgnoreCase));

        private UserRecord FindUser(RegistrationCodeRecord registration, BrokerAuthenticateRequestDto request)
        {
            UserRecord User(string name) => State.Users.FirstOrDefault(u => u.DirectoryId == registration.DirectoryId &&
                string.Equals(u.UserName, name, StringComparison.OrdinalIgnoreCase));

            if (!string.IsNullOrEmpty(request.AuthCode))
            {
                if (_reconnectCodes.TryGetValue(request.AuthCode, out var signedIn))
                {
                    return signedIn.DirectoryId == registration.DirectoryId ? signedIn : null;
                }

                var parts = DecodeAuthCode(request.AuthCode);
                var user = parts?.Length >= 3 && parts[0] == registration.DirectoryId ? User(parts[1]) : null;
                return user != null && user.Password == parts[2] ? user : null;
            }

            var named = User(request.UserName);
            if (named != null && request.Password != null)
            {
                return named.Password == StringUtils.FromSecureString(request.Password) ? named : null;
            }

            return named != null && request.SmartCardPin != null && !string.IsNullOrEmpty(named.SmartCardPin) &&
                   named.SmartCardPin == StringUtils.FromSecureString(request.SmartCardPin) ? named : null;
        }

        private static string[] DecodeAuthCode(string authCode)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(authCode ?? string.Empty)).Split('\n');
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static bool IsTrustedDevice(RegistrationCodeRecord registration, byte[] der)
        {
            try
            {
                using var certificate = X509CertificateLoader.LoadCertificate(der);
                return certificate.Issuer == registration.DeviceCertificateIssuer &&
                       certificate.NotBefore <= DateTime.Now && DateTime.Now <= certificate.NotAfter;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static Task<BrokerAuthenticateResponseDto> Refused(string message) =>
            Task.FromResult(new BrokerAuthenticateResponseDto { Success = false, ErrorMessage = message });
    }
}
