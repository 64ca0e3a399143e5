/*
 * Dialog view model for a single on/off setting plus a help link. SetData seeds both the starting
 * value and the current value, so the dialog opens with IsChanged false. Toggling IsHwAccEnabled
 * re-evaluates IsChanged against that starting value. Save sends the current value to the
 * presenter and then closes the dialog, while Cancel only closes it. The link command opens a URL
 * through WindowsDevice and logs any failure.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Windows;
using System.Windows.Input;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.HardwareAccelerationUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.WindowsCommon.Infrastructure;

namespace WorkSpacesClient.Windows.UseCases.HardwareAccelerationUseCase
{
    class HardwareAccelerationViewModel : DialogViewModelBase<IHardwareAccelerationPresenterInput>, IHardwareAccelerationPresenterOutput
    {
        private bool _isHwAccEnabledInitial;
        private bool _isHwAccEnabled;
        private string _hwAccHelpUrl;

        public string HwAccHelpUrl
        {
            get => _hwAccHelpUrl;
            set => SetProperty(ref _hwAccHelpUrl, value);
        }

        public ICommand CancelCommand { get; }

        public ICommand SaveCommand { get; }

        public ICommand LinkClickedCommand { get; }

        public HardwareAccelerationViewModel()
        {
            CancelCommand = new RelayCommand(CloseDialog);
            SaveCommand = new RelayCommand(Save);
            LinkClickedCommand = new RelayCommand<string>(OnLinkClicked);
        }

        public bool IsHwAccEnabled
        {
            get => _isHwAccEnabled;
            set
            {
                SetProperty(ref _isHwAccEnabled, value);
                // IsChanged is computed from this field and has no setter, so bindings to it only
                // refresh when it is raised here.
                OnPropertyChanged(nameof(IsChanged));
            }
        }

        public bool IsChanged => _isHwAccEnabled != _isHwAccEnabledInitial;

        public override string DialogTitle => LocalizedStrings.HARDWARE_ACCELERATION_DIALOG_TITLE;

        public void OnLinkClicked(string url)
        {
            try
            {
                WindowsDevice.ExecuteUrl(url);
            }
            catch (Exception e)
            {
                // Failures are only logged, so a bad link never surfaces an exception through the
                // command.
                Log.Error($"Failed to open {url}. {e.Message} : {e.StackTrace}");
            }
        }

        public void Save()
        {
            // The presenter receives the value before the dialog closes.
            Presenter.SetData(IsHwAccEnabled);
            CloseDialog();
        }

        public void SetData(bool isHwAccEnabled, string hwAccHelpUrl)
        {
            // The starting value must be set before IsHwAccEnabled, because that setter raises
            // IsChanged; for example, SetData(true, url) gives starting true and current true, so
            // IsChanged is false.
            _isHwAccEnabledInitial = isHwAccEnabled;
            IsHwAccEnabled = isHwAccEnabled;
            HwAccHelpUrl = hwAccHelpUrl;
        }
    }
}
