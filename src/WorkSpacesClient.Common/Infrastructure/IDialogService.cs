/*
 * Lets callers unregister a dialog by its presenter's type or close all dialogs.
 */
namespace WorkSpacesClient.Common.Infrastructure
{
    public interface IDialogService
    {
        void DeregisterDialog(Type presenterType);

        void CloseAllDialogs();
    }
}
