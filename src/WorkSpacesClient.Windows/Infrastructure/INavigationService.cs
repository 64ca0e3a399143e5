/*
 * Navigation contract for a view model and presenter pair. The view model must derive from
 * WindowsViewModelBase over the presenter input and implement the presenter output, and the
 * presenter must implement the input.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Windows.Infrastructure
{
    public interface INavigationService
    {
        void NavigateTo<TViewModel, TPresenter, TPresenterInput, TPresenterOutput>()
            where TViewModel : WindowsViewModelBase<TPresenterInput>, TPresenterOutput
            where TPresenter : PresenterBase<TPresenterOutput>,
            TPresenterInput
            where TPresenterInput : class, IPresenterInputBase
            where TPresenterOutput : class, IPresenterOutputBase;
        /// <summary>
        /// Overload with the same constraints that also takes a callback over the view model and
        /// presenter.
        /// </summary>
        void NavigateTo<TViewModel, TPresenter, TPresenterInput, TPresenterOutput>(
            System.Action<TViewModel, TPresenter> action)
            where TViewModel : WindowsViewModelBase<TPresenterInput>, TPresenterOutput
            where TPresenter : PresenterBase<TPresenterOutput>,
            TPresenterInput
            where TPresenterInput : class, IPresenterInputBase
            where TPresenterOutput : class, IPresenterOutputBase;
    }
}
