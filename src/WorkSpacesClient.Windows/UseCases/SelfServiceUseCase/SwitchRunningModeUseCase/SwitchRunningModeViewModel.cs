/*
 * Backs the dialog for picking a new running mode. The presenter calls SetRunningModeList, which
 * records the current mode and turns each mode name into a RunningModeOption with a localized
 * description. The option that matches the current mode is selected. Each change of selection
 * enables the switch button only when the new choice differs from the current mode. The switch
 * command sends the selected mode to the presenter.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.Common.Extensions;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction;
using WorkSpacesClient.Windows.UI;

namespace WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase;

public class SwitchRunningModeViewModel
    : DialogViewModelBase<ISwitchRunningModePresenterInput>, ISwitchRunningModePresenterOutput
{
    private ObservableCollection<RunningModeOption> _options;
    private RunningModeOption _selectedOption = null!;
    private bool _isSwitchButtonEnabled;

    public override string DialogTitle =>
        LocalizedStrings.SWITCH_RUNNING_MODE_DIALOG_TITLE;

    /// <summary>
    /// Options starts empty so SetRunningModeList can append to it.
    /// </summary>
    public SwitchRunningModeViewModel()
    {
        Options = new ObservableCollection<RunningModeOption>();
        CancelCommand = new RelayCommand(CloseDialog);
        SwitchCommand = new RelayCommand(Switch);
    }

    public void ShowErrorWithoutRetry(string localizedMessage)
    {
        if (MessageBox.Show(localizedMessage, null, MessageBoxButton.OK, MessageBoxImage.Error) == MessageBoxResult.OK)
        {
            CloseDialog();
        }
    }

    public void ShowErrorWithRetry(string localizedMessage)
    {
    }

    /// <summary>
    /// Needs SelectedOption to be set; SetRunningModeList sets it when the list contains the
    /// current mode.
    /// </summary>
    public void Switch()
    {
        Presenter.SwitchRunningMode(SelectedOption.RunningMode);
    }

    void ISwitchRunningModePresenterOutput.CloseDialog()
    {
        CloseDialog();
    }

    /// <summary>
    /// Options is not cleared, so a second call appends the modes again. Example: the names
    /// ALWAYS_ON and AUTO_STOP with current mode AUTO_STOP give two options with the second
    /// selected. The switch button stays disabled until ALWAYS_ON is picked.
    /// </summary>
    public void SetRunningModeList(List<string> runningModeList, RunningMode currentRunningMode)
    {
        // Set before the loop because the SelectedOption setter compares against it.
        CurrentRunningMode = currentRunningMode;
        runningModeList.ForEach(i =>
        {
            // Enum.Parse here is case-sensitive and throws ArgumentException for a name that is
            // not a RunningMode member.
            RunningMode runningMode = (RunningMode)System.Enum.Parse(typeof(RunningMode), i);

            bool isSameAsCurrentRunningMode = runningMode == CurrentRunningMode;
            string description = null!;
            // Modes other than ALWAYS_ON and AUTO_STOP keep a null description.
            switch (runningMode)
            {
                case RunningMode.ALWAYS_ON:
                    description = LocalizedStrings.RUNNING_MODE_ALWAYS_ON_DESCRIPTION;
                    break;
                case RunningMode.AUTO_STOP:
                    description = LocalizedStrings.RUNNING_MODE_AUTO_STOP_DESCRIPTION;
                    break;
            }
            RunningModeOption newRunningMode = new RunningModeOption(runningMode, description, isSameAsCurrentRunningMode);
            Options.Add(newRunningMode);
            if (isSameAsCurrentRunningMode) SelectedOption = newRunningMode;
        });
    }

    public RelayCommand CancelCommand { get; }
    public RelayCommand SwitchCommand { get; }

    /// <summary>
    /// Plain auto-property without change notification.
    /// </summary>
    public RunningMode CurrentRunningMode { get; set; }

    public ObservableCollection<RunningModeOption> Options
    {
        get => _options;
        set => SetProperty(ref _options, value);
    }
    public RunningModeOption SelectedOption
    {
        get => _selectedOption;
        set
        {
            SetProperty(ref _selectedOption, value);
            // This reads RunningMode from the new value, so the value must not be null. The enable
            // flag is recomputed on every assignment, even one that leaves the selection
            // unchanged.
            IsSwitchButtonEnabled = CurrentRunningMode != SelectedOption.RunningMode;
        }
    }
    public string AmazonPricingUrlDisplay => LocalizedStrings.AMAZON_WORKSPACES_PRICING;
    public string AmazonPricingUrl => "https://cloud-desktop.example/pricing/";
    public bool IsSwitchButtonEnabled
    {
        get => _isSwitchButtonEnabled;
        set => SetProperty(ref _isSwitchButtonEnabled, value);
    }
}
