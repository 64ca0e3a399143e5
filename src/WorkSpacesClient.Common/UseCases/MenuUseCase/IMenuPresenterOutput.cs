/*
 * View side of the menu: receives the whole localized menu tree on each render.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.MenuUseCase
{
    public interface IMenuPresenterOutput : IPresenterOutputBase
    {
        void RenderMenu(MenusDto menus);
    }
}
