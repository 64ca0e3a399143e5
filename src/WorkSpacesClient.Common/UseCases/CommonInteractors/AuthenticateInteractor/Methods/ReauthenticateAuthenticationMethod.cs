namespace WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods
{
    /// <summary>Signing in again after the session ended, with the current registration's methods.</summary>
    public class ReauthenticateAuthenticationMethod : BaseAuthenticationMethod
    {
    }
}
