namespace WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods
{
    /// <summary>Signing in again with the credentials cached by the previous session.</summary>
    public class ReconnectAuthenticationMethod : BaseAuthenticationMethod
    {
    }
}
