/*
 * Backs the rebuild confirmation dialog. The rebuild command asks the presenter to rebuild and
 * cancel closes the dialog. The presenter reports back through Close or ShowErrorWithoutRetry.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.Windows.UI;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.RebuildPresenter;

namespace WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.RebuildUseCase;

internal class RebuildViewModel
    : DialogViewModelBase<IRebuildPresenterInput>, IRebuildPresenterOutput
{

    public override string DialogTitle =>
        LocalizedStrings.REBUILD_WORKSPACE;

    /// <summary>
    /// These getters build a new command on every read, so each binding holds whichever instance it
    /// fetched.
    /// </summary>
    public RelayCommand CancelClickCommand => new RelayCommand(CloseDialog);
    public RelayCommand RebuildClickCommand => new RelayCommand(Rebuild);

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

    private void Rebuild()
    {
        Presenter.Rebuild();
    }
}
