/*
 * Contract for the in-session Disconnect item, called by MenuPresenter on click.
 */
namespace WorkSpacesClient.Common.UseCases.MenuUseCase.MenuActions
{
    public interface IDisconnectWorkspaceMenuAction
    {
        void DisconnectWorkspace();
    }
}
