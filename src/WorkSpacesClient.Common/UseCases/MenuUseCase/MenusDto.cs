/*
 * Wrapper holding the top-level menus handed to the view in one render.
 */
namespace WorkSpacesClient.Common.UseCases.MenuUseCase
{
    public class MenusDto
    {
        public List<MenuDto> Menu { get; set; } = new List<MenuDto>();
    }
}
