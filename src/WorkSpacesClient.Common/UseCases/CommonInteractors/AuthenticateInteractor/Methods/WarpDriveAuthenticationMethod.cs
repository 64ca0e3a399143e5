using WorkSpacesClient.Common.UseCases.Authenticate.WarpDriveAuthentication;

namespace WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods
{
    /// <summary>Sign-in through the WarpDrive web pages.</summary>
    public class WarpDriveAuthenticationMethod : BaseAuthenticationMethod
    {
        /// <summary>Set when the pages were already passed (a sign-in again from workspace preparation): the step is skipped.</summary>
        public WarpdriveSuccessAuthCredentials Credentials { get; set; }
    }
}
