/*
 * Drives the dialog that confirms ending a pools session. The end command asks the presenter to
 * terminate and reports true through SessionTerminate, while closing after an error reports false.
 */
using System;
using System.Windows;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.TerminateUseCase;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.Windows.UI;

namespace WorkSpacesClient.Windows.UseCases.EndPoolsSessionUseCase
{
    class EndPoolsSessionViewModel : DialogViewModelBase<ITerminateUseCaseInput>, ITerminateUseCaseOutput
    {
        public override string DialogTitle => LocalizedStrings.END_SESSION;

        /// <summary>
        /// Both commands are expression-bodied, so each read builds a new RelayCommand; cancel
        /// closes the dialog without raising SessionTerminate.
        /// </summary>
        public RelayCommand CancelCommand => new RelayCommand(CloseDialog);
        public RelayCommand EndSessionCommand => new RelayCommand(EndPoolsSession);

        public event Action<bool> SessionTerminate;

        public void ShowErrorWithoutRetry(string localizedMessage)
        {
            // The box blocks until it is dismissed, and an OK result leads to Close, which reports
            // false and shuts the dialog.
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
            SessionTerminate?.Invoke(false);
            CloseDialog();
        }

        private void EndPoolsSession()
        {
            Presenter.Terminate();
            // True is raised as soon as Terminate returns; this method does not close the dialog
            // itself.
            SessionTerminate?.Invoke(true);
        }
    }
}
