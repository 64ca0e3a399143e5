using System.Security;

namespace WorkSpacesClient.Common.UseCases.Authenticate.WarpDriveAuthentication
{
    /// <summary>What a successful WarpDrive sign-in hands back to the page before sign-in.</summary>
    public class WarpdriveSuccessAuthCredentials
    {
        public string AuthCode { get; set; }

        public string UserName { get; set; }

        public SecureString Password { get; set; }
    }
}
