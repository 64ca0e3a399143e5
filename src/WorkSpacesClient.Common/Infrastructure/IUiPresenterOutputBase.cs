/*
 * Presenter output that shows an already localized error, with or without a retry choice.
 */
namespace WorkSpacesClient.Common.Infrastructure
{
    public interface IUiPresenterOutputBase : IPresenterOutputBase
    {
        void ShowErrorWithoutRetry(string localizedMessage);
        void ShowErrorWithRetry(string localizedMessage);
    }
}
