/*
 * Contract for the Send Ctrl+Alt+Del item, called by MenuPresenter on click.
 */
namespace WorkSpacesClient.Common.UseCases.MenuUseCase.MenuActions
{
    public interface ISendCtrlAltDeleteMenuAction
    {
        void SendCtrlAltDelete();
    }
}
