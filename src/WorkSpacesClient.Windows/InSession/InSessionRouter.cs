/*
 * Handles the two ways out of a session: the disconnect screen and the workspace status screen.
 * Each path first shows and activates the application's main window, then asks the navigation
 * service to build the target view model and presenter. For a disconnect, the reason is handed to
 * the presenter through the setup callback. The detail text is only written to the log.
 */
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.UseCases.DisplayWorkspaceStatusUseCase;
using WorkSpacesClient.Common.UseCases.SessionEndedUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.UseCases.DisplayWorkspaceStatusUseCase;
using WorkSpacesClient.Windows.UseCases.SessionEndedUseCase;

namespace WorkSpacesClient.Windows.InSession
{
    public class InSessionRouter : IInSessionRouter
    {
        private readonly INavigationService _navigationService;

        public InSessionRouter(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public void NavigateToSessionEnded(DisconnectReason reason, string reasonDetail)
        {
            Log.Info($"Session ended: {reason} ({reasonDetail})");
            ShowMainWindow();
            // The callback runs on the created presenter, which is how the reason reaches the
            // session-ended screen.
            _navigationService.NavigateTo<SessionEndedViewModel, SessionEndedPresenter, ISessionEndedPresenterInput, ISessionEndedPresenterOutput>(
                (vm, presenter) => presenter.SetDisconnectReason(reason));
        }

        public void NavigateToWorkspaceStatus()
        {
            ShowMainWindow();
            _navigationService.NavigateTo<DisplayWorkspaceStatusViewModel, DisplayWorkspaceStatusPresenter, IDisplayWorkspaceStatusPresenterInput, IDisplayWorkspaceStatusPresenterOutput>();
        }

        private static void ShowMainWindow()
        {
            // Both lookups are null-conditional, so without an application or a main window
            // nothing happens and navigation still proceeds.
            var mainWindow = System.Windows.Application.Current?.MainWindow;
            mainWindow?.Show();
            mainWindow?.Activate();
        }
    }
}
