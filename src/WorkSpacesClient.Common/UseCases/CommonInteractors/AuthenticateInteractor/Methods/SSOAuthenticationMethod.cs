namespace WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods
{
    /// <summary>Signing in with the identity provider in the system browser.</summary>
    public class SSOAuthenticationMethod : BaseAuthenticationMethod
    {
    }
}
