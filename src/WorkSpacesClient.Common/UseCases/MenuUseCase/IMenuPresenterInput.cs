/*
 * Entry points from the menu view: render the menu first, then report clicked items.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.MenuUseCase
{
    public interface IMenuPresenterInput : IPresenterInputBase
    {
        void InitMenuRendering();
        void OnMenuItemClick(ActionContext context);
    }
}
