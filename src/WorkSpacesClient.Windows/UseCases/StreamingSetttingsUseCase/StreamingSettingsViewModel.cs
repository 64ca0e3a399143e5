/*
 * A dialog view model for one setting, high-DPI streaming mode. SetData records the starting value
 * and shows it, and IsChanged compares the current value with that start. Save passes the current
 * value to the presenter and then closes; Cancel closes without passing anything.
 */
using System.Windows.Input;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.StreamingSettingsUseCase;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.Windows.UI;

namespace WorkSpacesClient.Windows.UseCases.StreamingSetttingsUseCase
{
    public class StreamingSettingsViewModel : DialogViewModelBase<IStreamingSettingsPresenterInput>, IStreamingSettingsPresenterOutput
    {
        private bool _isHighDpiStreamingModeInitial;
        private bool _isHighDpiStreamingMode;

        public StreamingSettingsViewModel()
        {
            CancelCommand = new RelayCommand(CloseDialog);
            SaveCommand = new RelayCommand(Save);
        }

        public ICommand CancelCommand { get; }

        public ICommand SaveCommand { get; }

        public bool IsHighDpiStreamingMode
        {
            get => _isHighDpiStreamingMode;
            set
            {
                SetProperty(ref _isHighDpiStreamingMode, value);
                // IsChanged is computed with no field of its own, so the setter raises its change
                // notice too; for example, starting at false and then ticking true turns IsChanged
                // true.
                OnPropertyChanged(nameof(IsChanged));
            }
        }

        public bool IsChanged => _isHighDpiStreamingMode != _isHighDpiStreamingModeInitial;

        public override string DialogTitle => LocalizedStrings.STREAMING_SETTINGS_DIALOG_TITLE;

        public void SetData(bool isHighDpiStreamingMode)
        {
            // The initial value is stored before the property is set, so the IsChanged notice that
            // the setter raises already reads false.
            _isHighDpiStreamingModeInitial = isHighDpiStreamingMode;
            IsHighDpiStreamingMode = isHighDpiStreamingMode;
        }

        private void Save()
        {
            Presenter.SetData(IsHighDpiStreamingMode);
            CloseDialog();
        }
    }
}
