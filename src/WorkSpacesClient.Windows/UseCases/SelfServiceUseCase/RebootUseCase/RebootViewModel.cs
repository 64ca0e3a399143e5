/*
 * Backs the reboot confirmation dialog. The reboot command asks the presenter to reboot and cancel
 * closes the dialog. The presenter reports back through Close or ShowErrorWithoutRetry.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.Windows.UI;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.RebootPresenter;

namespace WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.RebootUseCase;

internal class RebootViewModel
    : DialogViewModelBase<IRebootPresenterInput>, IRebootPresenterOutput
{

    public override string DialogTitle =>
        LocalizedStrings.REBOOT_WORKSPACE;

    /// <summary>
    /// These getters build a new command on every read, so each binding holds whichever instance it
    /// fetched.
    /// </summary>
    public RelayCommand CancelClickCommand => new RelayCommand(CloseDialog);
    public RelayCommand RebootClickCommand => new RelayCommand(Reboot);

    /// <summary>
    /// Closes the dialog once the OK-only error box is dismissed.
    /// </summary>
    public void ShowErrorWithoutRetry(string localizedMessage)
    {
        if (MessageBox.Show(localizedMessage, null, MessageBoxButton.OK, MessageBoxImage.Error) == MessageBoxResult.OK)
        {
            Close();
        }
    }

    public void ShowErrorWithRetry(string localizedMessage)
    {
    }

    public void Close()
    {
        CloseDialog();
    }

    private void Reboot()
    {
        Presenter.Reboot();
    }
}
