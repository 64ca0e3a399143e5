namespace WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods
{
    /// <summary>Sign-in through the WarpDrive web pages.</summary>
    public class WarpDriveAuthenticationMethod : BaseAuthenticationMethod
    {
    }
}
