using System.Windows;
using Autofac;
using WorkSpacesClient.Common.UseCases.MenuUseCase;
using WorkSpacesClient.Windows.UseCases.MenuUseCase;

namespace WorkSpacesClient.Windows
{
    /// <summary>
    /// The program's entry point: builds the container around the main window, wires the shell and the menu,
    /// hands the command line and the workspaces:// link to their gateways and starts the start-up use case.
    /// </summary>
    public partial class App : Application
    {
        private const string UriScheme = "workspaces://";
        private WindowsBootstrap _bootstrap;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var mainWindow = new MainWindow();
            _bootstrap = new WindowsBootstrap(mainWindow);
            _bootstrap.Initialize();

            var shellViewModel = _bootstrap.GetShellViewModel();
            var shellPresenter = _bootstrap.GetShellPresenter();
            // The view model and presenter hold references to each other, and both links are set
            // before the window gets the view model as its DataContext.
            shellViewModel.SetPresenter(shellPresenter);
            shellPresenter.SetInput(shellViewModel);
            mainWindow.DataContext = shellViewModel;
            // Both casts assume the container returns these concrete types; any other registration
            // makes them throw InvalidCastException.
            var menuCoordinator = (MenuCoordinator)_bootstrap.GetContainer().Resolve<IMenuPresenterOutput>();
            ((MenuPresenter)_bootstrap.GetContainer().Resolve<IMenuPresenterInput>()).SetInput(menuCoordinator);
            mainWindow.RegisterWindow(menuCoordinator);

            _bootstrap.GetCliGateway().SetArguments(e.Args);
            var uri = e.Args.FirstOrDefault(arg => arg.StartsWith(UriScheme, StringComparison.OrdinalIgnoreCase));
            if (uri != null)
            {
                _bootstrap.GetUriSchemeGateway().SetUri(uri);
            }
            // The config is read even when no link was set above, so it can be null.
            var link = _bootstrap.GetUriSchemeGateway().GetStartUpConfig();
            // Shutdown happens only when the link has an auth state and HandOver returns true; a
            // false result falls through to the normal start-up.
            if (link?.AuthState != null && _bootstrap.GetContainer().Resolve<ipc.SSOAuthenticationClient>().HandOver(link.AuthCode, link.AuthState, link.AuthProvider))
            {
                Shutdown();
                return;
            }

            MainWindow = mainWindow;
            mainWindow.Show();
            // The task is discarded without being awaited, so OnStartup returns at once and
            // nothing here observes its outcome.
            _ = _bootstrap.GetStartupPresenter().BeginUseCase();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Null-conditional, so an exit before OnStartup assigned the bootstrap does not throw.
            _bootstrap?.Dispose();
            base.OnExit(e);
        }
    }
}
