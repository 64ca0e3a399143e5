/*
 * Opens a menu-task dialog as a modal window owned by the application's main window. Its presenter
 * and view model are resolved from a new child dependency scope. If a dialog for the same
 * presenter type is already open, that window is activated instead. The window's Loaded event
 * starts the presenter's use case. The view model's closed event notifies the main window and then
 * disposes the presenter and the child scope.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Autofac;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.PerformancePlugin;
using WorkSpacesClient.Common.UseCases.CommonGateways;

namespace WorkSpacesClient.Windows.Infrastructure.Dialog
{
    public class DialogService : BaseDialogService
    {
        private readonly ILifetimeScope _lifetimeScope;
        private readonly ViewToViewModelMapper _viewToViewModelMapper;
        private readonly IMainWindow _mainWindow;

        public DialogService(ILifetimeScope lifetimeScope,
            ViewToViewModelMapper viewToViewModelMapper,
            IMainWindow mainWindow) : base(lifetimeScope, viewToViewModelMapper, mainWindow)
        {
            _lifetimeScope = lifetimeScope;
            _viewToViewModelMapper = viewToViewModelMapper;
            _mainWindow = mainWindow;
        }

        public override async Task ShowMenuTasksDialogBoxAsync<TViewModel, TPresenter, TPresenterInput, TPresenterOutput>()
        {
            // One dialog per presenter type: an open one is brought forward, and no scope, task ID
            // or session task is created.
            if (IsDialogAlreadyOpened<TPresenter>(out var existingWindow))
            {
                if (existingWindow != null) existingWindow.Activate();

                return;
            }

            // Child scope that owns everything resolved below for this dialog. It is disposed only
            // in the closed handler.
            var currentLifetimeScope = _lifetimeScope.BeginLifetimeScope("MenuTaskWindowServices");

            // A new GUID per dialog is both set as the task ID and used to start the session task,
            // so the two share one identifier.
            var guid = Guid.NewGuid();
            currentLifetimeScope.Resolve<ITaskIdentifierService>().SetId(guid.ToString());
            currentLifetimeScope.Resolve<IPexAgentProxyService>().StartSessionTask(guid);

            var presenter = currentLifetimeScope.Resolve<TPresenter>();
            var dialogWindow = currentLifetimeScope.Resolve<DialogWindow>();
            var viewModel = currentLifetimeScope.Resolve<TViewModel>();

            bool shouldHideClose = _viewToViewModelMapper.ViewsWithoutClose.Contains((typeof(TViewModel)));
            // The DialogWindow resolved above is replaced by one built directly from this service,
            // the presenter's type and the close-button flag.
            dialogWindow = new DialogWindow(this, presenter.GetType(),shouldHideClose);
            viewModel.SetDialogWindow(dialogWindow);

            // Starting the use case on Loaded means it runs once the window is shown. Exceptions
            // are logged and rethrown.
            dialogWindow.Loaded += async (o, e) =>
            {
                try
                {
                    await presenter.BeginUseCase().ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    Log.Error($"Fatal Error caught in {GetType()} - BeginUseCase of Presenter {GetType()} . {ex}");
                    throw;
                }
            };

            // Order matters: the main window is told first, then the presenter is disposed before
            // the scope that created it.
            viewModel.OnDialogWindowClosed += (o, e) =>
            {
                try
                {
                    _mainWindow.PopUpClosed();
                    presenter.Dispose();
                    currentLifetimeScope.Dispose();
                }
                catch (Exception ex)
                {
                    Log.Error($"Fatal Error caught in {GetType()} - Dispose of Presenter {GetType()} . {ex}");
                    throw;
                }
            };


            // Registers the window under the presenter type; the window deregisters itself when it
            // closes.
            AddOpenedDialog(presenter.GetType(), dialogWindow);

            dialogWindow.SetContentControl(viewModel);
            dialogWindow.Owner = Application.Current.MainWindow;

            // ShowDialog blocks until the window closes, so the returned task completes only after
            // the dialog is gone.
            dialogWindow.ShowDialog();
        }
    }
}
