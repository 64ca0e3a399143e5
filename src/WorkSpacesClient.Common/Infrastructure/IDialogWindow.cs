/*
 * A dialog window that can be retitled, closed, set to close when deactivated, and given a
 * should-close callback.
 */
namespace WorkSpacesClient.Common.Infrastructure
{
    public interface IDialogWindow
    {
        void SetTitle(string title);
        void CloseWindow();
        bool CloseWhenDeactivated { get; set; }
        void SetWindowShouldCloseCallBack(Func<bool> func);
    }
}
