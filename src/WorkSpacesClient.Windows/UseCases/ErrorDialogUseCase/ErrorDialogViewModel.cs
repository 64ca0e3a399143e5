/*
 * Shows an error dialog whose title and message come from the presenter through SetErrorContext,
 * with a close command that shuts the dialog.
 */
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.ErrorDialogUseCase;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.Windows.UI;

namespace WorkSpacesClient.Windows.UseCases.ErrorDialogUseCase
{
    public class ErrorDialogViewModel : DialogViewModelBase<IErrorDialogPresenterInput>, IErrorDialogPresenterOutput
    {
        public RelayCommand CloseClickCommand => new RelayCommand(CloseWindow);

        private string _title;
        public string Title
        {
            // A null value reads back as an empty string, so bindings and TitleVisible never see
            // null.
            get => _title ?? "";
            set
            {
                SetProperty(ref _title, value);
                // TitleVisible is computed from Title, so its change has to be raised here by
                // hand.
                OnPropertyChanged(nameof(TitleVisible));
            }
        }

        public bool TitleVisible => !string.IsNullOrEmpty(Title);

        private string _message;
        public string Message
        {
            get => _message ?? "";
            set => SetProperty(ref _message, value);
        }

        public override string DialogTitle => LocalizedStrings.GENERIC_ERROR;

        public void SetErrorContext(ErrorDialogContext context)
        {
            // A null context sets both fields to null, which reads as empty text and hides the
            // title.
            Title = context?.LocalizedErrorTitle;
            Message = context?.LocalizedErrorMessage;
        }

        public void CloseWindow()
        {
            CloseDialog();
        }
    }
}
