/*
 * Opens use-case dialogs built from a presenter and a view model resolved from the Autofac scope.
 * A dictionary keyed by presenter type holds the open window for each type, so a second request
 * activates that window instead of opening another one. DeregisterDialog frees a slot, and
 * CloseAllDialogs closes every tracked window. The view model and presenter are wired to each
 * other before the window is shown, and the use case starts when the window has loaded.
 */
using System.Windows;
using Autofac;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Windows.Infrastructure.Dialog
{
    /// <summary>
    /// Opens the dialogs of the use cases: one window per presenter type, brought to front when it is open already.
    /// </summary>
    public abstract class BaseDialogService : IDialogService
    {
        /// <summary>
        /// Holds at most one window per presenter type; an entry stays until DeregisterDialog
        /// removes it.
        /// </summary>
        private readonly Dictionary<Type, Window> _openedDialogs = new Dictionary<Type, Window>();
        private readonly ILifetimeScope _scope;
        private readonly ViewToViewModelMapper _mapper;
        private readonly IMainWindow _owner;

        protected BaseDialogService(ILifetimeScope lifetimeScope, ViewToViewModelMapper viewToViewModelMapper,
            IMainWindow mainWindow)
        {
            _scope = lifetimeScope;
            _mapper = viewToViewModelMapper;
            _owner = mainWindow;
        }

        public abstract Task ShowMenuTasksDialogBoxAsync<TViewModel, TPresenter, TPresenterInput, TPresenterOutput>()
            where TViewModel : DialogViewModelBase<TPresenterInput>, TPresenterOutput
            where TPresenter : PresenterBase<TPresenterOutput>, TPresenterInput
            where TPresenterInput : class, IPresenterInputBase
            where TPresenterOutput : class, IPresenterOutputBase;

        /// <param name="isModal">waits for the dialog to close</param>
        /// <param name="action">runs on the view model and the presenter before the use case begins</param>
        /// <param name="coveringOverlay">keeps the dialog above the full-screen session windows</param>
        public void ShowDialog<TViewModel, TPresenter, TPresenterInput, TPresenterOutput>(bool isModal = false,
            Action<TViewModel, TPresenter> action = null, bool coveringOverlay = true)
            where TViewModel : DialogViewModelBase<TPresenterInput>, TPresenterOutput
            where TPresenter : PresenterBase<TPresenterOutput>, TPresenterInput
            where TPresenterInput : class, IPresenterInputBase
            where TPresenterOutput : class, IPresenterOutputBase
        {
            // For a type that is already open, action is not run and isModal is ignored; the
            // existing window is only activated.
            if (IsDialogAlreadyOpened<TPresenter>(out var existingWindow))
            {
                existingWindow?.Activate();
                return;
            }

            var presenter = _scope.Resolve<TPresenter>();
            var viewModel = _scope.Resolve<TViewModel>();
            var dialogWindow = new DialogWindow(this, typeof(TPresenter),
                _mapper.ViewsWithoutClose.Contains(typeof(TViewModel)))
            {
                Topmost = coveringOverlay
            };
            // Wiring order: the view model gets its window and presenter, the presenter takes the
            // view model as its input, and then action can adjust both before anything is shown.
            viewModel.SetDialogWindow(dialogWindow);
            viewModel.SetPresenter(presenter);
            presenter.SetInput(viewModel);
            action?.Invoke(viewModel, presenter);

            // The use case begins only once the window has loaded. A failure is logged and
            // rethrown from an async void handler, so it reaches the dispatcher rather than the
            // caller of ShowDialog.
            dialogWindow.Loaded += async (o, e) =>
            {
                try
                {
                    await presenter.BeginUseCase().ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    Log.Error($"Fatal Error caught in {GetType()} - BeginUseCase of Presenter {typeof(TPresenter)} . {ex}");
                    throw;
                }
            };
            // On close, the main window is reactivated and the presenter disposed; the dictionary
            // entry is not removed here.
            viewModel.OnDialogWindowClosed += (o, e) =>
            {
                _owner.PopUpClosed();
                presenter.Dispose();
            };

            // The window is registered before it is shown, so a request made while it is opening,
            // or during a modal loop, finds it.
            AddOpenedDialog(typeof(TPresenter), dialogWindow);
            dialogWindow.SetContentControl(viewModel);
            // The dialog is owned by the main window only when that window is loaded and is not
            // this dialog itself.
            if (Application.Current?.MainWindow != dialogWindow && Application.Current?.MainWindow?.IsLoaded == true)
            {
                dialogWindow.Owner = Application.Current.MainWindow;
            }

            if (isModal)
            {
                // Blocks until the dialog closes.
                dialogWindow.ShowDialog();
            }
            else
            {
                dialogWindow.Show();
            }
        }

        protected bool IsDialogAlreadyOpened<TPresenter>(out Window window)
        {
            return _openedDialogs.TryGetValue(typeof(TPresenter), out window);
        }

        protected void AddOpenedDialog(Type presenterType, Window window)
        {
            _openedDialogs[presenterType] = window;
        }

        public void DeregisterDialog(Type presenterType)
        {
            _openedDialogs.Remove(presenterType);
        }

        public void CloseAllDialogs()
        {
            // A copy is iterated so entries can leave the dictionary while the windows close.
            foreach (var dialog in _openedDialogs.Values.ToList())
            {
                dialog.Close();
            }
        }
    }
}
