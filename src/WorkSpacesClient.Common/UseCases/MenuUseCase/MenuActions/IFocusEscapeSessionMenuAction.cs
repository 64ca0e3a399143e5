/*
 * One-method contract for an in-session action that a menu handler can call.
 */
namespace WorkSpacesClient.Common.UseCases.MenuUseCase.MenuActions
{
    public interface IFocusEscapeSessionMenuAction
    {
        void FocusEscapeSession();
    }
}
