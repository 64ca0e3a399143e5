/*
 * Backs the dialog that turns automatic log upload on or off. The presenter fills it through
 * SetAutoLogUploadProperties, which records the starting value. Toggling IsAutoLogUploadEnabled
 * then re-evaluates IsChanged against that starting value. Save passes the current choice to the
 * presenter and closes the dialog, while Cancel closes it without calling the presenter.
 */
using System;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.AutoLogUploadUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.WindowsCommon.Infrastructure;

#nullable enable
namespace WorkSpacesClient.Windows.UseCases.AutoLogUploadUseCase
{
    internal class AutoLogUploadViewModel : DialogViewModelBase<IAutoLogUploadPresenterInput>, IAutoLogUploadPresenterOutput
    {
        /// <summary>
        /// Baseline for IsChanged, written only by SetAutoLogUploadProperties; the live value in
        /// _isAutoLogUploadEnabled is compared against it.
        /// </summary>
        private bool _isAutoLogUploadEnabledInitial;
        private bool _isAutoLogUploadEnabled;
        private string? _autoLogUploadHelpUrl;
        private string? _deviceId;

        public string? AutoLogUploadHelpUrl
        {
            get => _autoLogUploadHelpUrl;
            set => SetProperty(ref _autoLogUploadHelpUrl, value);
        }

        public string? DeviceId
        {
            get => _deviceId;
            set => SetProperty(ref _deviceId, value);
        }

        public ICommand CancelCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand LinkClickedCommand { get; }

        public AutoLogUploadViewModel()
        {
            CancelCommand = new RelayCommand(CloseDialog);
            SaveCommand = new RelayCommand(Save);
            LinkClickedCommand = new RelayCommand<string>(OpenUrl);
        }

        public bool IsAutoLogUploadEnabled
        {
            get => _isAutoLogUploadEnabled;
            set 
            {
                SetProperty(ref _isAutoLogUploadEnabled, value);
                // IsChanged is computed and has no backing field, so bindings to it refresh only
                // because of this explicit notification.
                OnPropertyChanged(nameof(IsChanged));
            }
        }

        public bool IsChanged => _isAutoLogUploadEnabled != _isAutoLogUploadEnabledInitial;

        public override string DialogTitle => LocalizedStrings.AUTO_LOG_UPLOAD_DIALOG_TITLE;


        private void OpenUrl(string? url)
        {
            try
            {
                WindowsDevice.ExecuteUrl(url);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so a link that cannot be opened leaves
                // the dialog running instead of surfacing through the command.
                Common.Infrastructure.Diagnostics.Log.Error("Failed to open " + url + ". " + ex.Message, ex);
            }
        }
        private void Save()
        {
            Presenter.SetAutoLogUpload(IsAutoLogUploadEnabled);
            CloseDialog();
        }

        public void SetAutoLogUploadProperties(bool isAutoLogUploadEnabled, string? autoLogUploadHelpUrl, string? deviceId)
        {
            // The baseline is stored before the live value, so the IsChanged notification raised
            // by the next setter already sees both equal and reports false.
            _isAutoLogUploadEnabledInitial = isAutoLogUploadEnabled;
            IsAutoLogUploadEnabled = isAutoLogUploadEnabled;
            AutoLogUploadHelpUrl = autoLogUploadHelpUrl;
            // The raw id is inserted into the localized DEVICE_ID format string, so DeviceId holds
            // display text rather than the bare identifier.
            DeviceId =  string.Format(LocalizedStrings.DEVICE_ID, deviceId);
        }
    }
}
