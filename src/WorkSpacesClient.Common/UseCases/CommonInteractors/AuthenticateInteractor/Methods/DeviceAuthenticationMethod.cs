namespace WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods
{
    /// <summary>Checking that this device may connect.</summary>
    public class DeviceAuthenticationMethod : BaseAuthenticationMethod
    {
    }
}
