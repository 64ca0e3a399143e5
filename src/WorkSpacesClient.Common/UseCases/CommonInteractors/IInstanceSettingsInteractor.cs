namespace WorkSpacesClient.Common.UseCases.CommonInteractors
{
    /// <summary>Settings of the running client instance.</summary>
    public interface IInstanceSettingsInteractor
    {
    }
}
