/*
 * Two-valued flag holding the visible and enabled state of menu items.
 */
namespace WorkSpacesClient.Common.UseCases.MenuUseCase
{
    public enum EnhancedBool
    {
        False,
        True
    }
}
