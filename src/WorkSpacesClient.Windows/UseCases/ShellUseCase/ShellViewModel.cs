/*
 * View model for the main window shell; its only behavior is a command that forwards the
 * manage-registrations action to the presenter.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.UseCases.ShellUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.UI;

namespace WorkSpacesClient.Windows.UseCases.ShellUseCase
{
    /// <summary>
    /// View model for <see cref="MainWindow"/>
    /// </summary>
    public class ShellViewModel : WindowsViewModelBase<IShellPresenterInput>, IShellPresenterOutput
    {
        public ShellViewModel()
        {
            // The command is built once per view model and reused by every binding.
            ManageRegistrationsCommand = new RelayCommand(NavigateToManageRegistrations);
        }

        private void NavigateToManageRegistrations()
        {
            Presenter.NavigateToManageRegistrations();
        }

        public RelayCommand ManageRegistrationsCommand { get; set; }
    }
}
