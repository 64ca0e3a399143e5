/*
 * Shared view model for transition pages, with the page logic supplied by the presenter type T.
 * The presenter calls SetTitle, which goes through Title so that SetProperty raises the change for
 * bound views.
 */
using WorkSpacesClient.Common.Infrastructure.Localization;
using WorkSpacesClient.Common.UseCases.BaseTransitionPageUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.UI;

namespace WorkSpacesClient.Windows.UseCases.BaseTransitionPageUseCase
{
    /// <summary>
    /// All the View Model logic common to BeginAuthenticator and BeginPreSession sub pages.
    /// </summary>
    public class BaseTransitionPageViewModel<T>: WindowsViewModelBase<T>, IBaseTransitionPresenterOutput where T: class, IBaseTransitionPresenterInput
    {
        private string _title;

        public string Title
        {
            get=>_title;
            set
            {
                SetProperty(ref _title, value);
            }
        }

        public bool IsStatusIconSpinning
        {
            // Constant true with no setter and no change notification, so a binding to the status
            // icon always sees it spinning.
            get => true;
        }
        public void SetTitle(string title)
        {
            Title = title;
        }
    }
}
