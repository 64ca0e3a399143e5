/*
 * Instance settings interactor implementing its interface, with no members of its own.
 */
namespace WorkSpacesClient.Common.UseCases.CommonInteractors
{
    public class InstanceSettingsInteractor : IInstanceSettingsInteractor
    {
    }
}
