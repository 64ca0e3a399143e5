namespace WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods
{
    /// <summary>One step of signing in to a registration; the authentication manager runs them in turn.</summary>
    public abstract class BaseAuthenticationMethod
    {
    }
}
