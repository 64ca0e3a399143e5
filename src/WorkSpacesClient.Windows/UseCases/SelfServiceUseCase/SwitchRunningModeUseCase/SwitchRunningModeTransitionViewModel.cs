/*
 * Drives the progress dialog shown while the running mode changes, and it starts with a spinning
 * spinner icon. SetNewRunningMode stores the target mode and shows a switching message.
 * ShowSuccess or ShowError replace that message and swap in a still success or error icon.
 * ShowSuccess reuses the stored mode, so SetNewRunningMode has to come first. Closing the window
 * cancels the presenter's polling.
 */
using System;
using System.Windows.Media;
using WorkSpacesClient.Common;
using WorkSpacesClient.Common.Extensions;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction;
using WorkSpacesClient.Windows.Infrastructure.Dialog;

namespace WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase;

internal class SwitchRunningModeTransitionViewModel
    : DialogViewModelBase<ISwitchRunningModeTransitionPresenterInput>, ISwitchRunningModeTransitionPresenterOutput
{
    private ImageSource? _iconImageSource;
    private string? _message;
    private RunningMode _newRunningMode;

    /// <summary>
    /// Keys of image resources that SetStatusIcon looks up in the application's resources.
    /// </summary>
    protected const string SUCCESS_ICON_NAME = "SuccessDrawingImage";
    protected const string ERROR_ICON_NAME = "ErrorDrawingImage";
    protected const string SPINNER_ICON_NAME = "SpinnerDrawingImage";

    public override string DialogTitle =>
        LocalizedStrings.SWITCH_RUNNING_MODE_DIALOG_TITLE;

    /// <summary>
    /// Starts true to match the spinner that the constructor sets.
    /// </summary>
    private bool _isStatusIconSpinning = true;

    public SwitchRunningModeTransitionViewModel() : base()
    {
        SetStatusIcon(SPINNER_ICON_NAME, true);
    }

    public ImageSource? IconImageSource
    {
        get => _iconImageSource;
        set => SetProperty(ref _iconImageSource, value);
    }

    public bool IsStatusIconSpinning
    {
        get => _isStatusIconSpinning;
        set => SetProperty(ref _isStatusIconSpinning, value);
    }

    public string? Message { get => _message; set => SetProperty(ref _message, value); }
    /// <summary>
    /// The spin flag is set before the icon, and isSpinning defaults to false, so only the spinner
    /// passes true. A lookup failure is logged at debug level and leaves the previous icon in
    /// place.
    /// </summary>
    protected void SetStatusIcon(string icon_name, bool isSpinning = false)
    {
        IsStatusIconSpinning = isSpinning;
        try
        {
            // FindResource throws when the key is missing, and the as cast yields null if the
            // resource is not an ImageSource.
            IconImageSource = System.Windows.Application.Current.FindResource(icon_name) as ImageSource;
        }
        catch (Exception e)
        {
            Log.Debug("Status icon failed to load: {0}", e.Message);
        }
    }

    public void SetNewRunningMode(RunningMode runningMode)
    {
        _newRunningMode = runningMode;
        Message = string.Format(LocalizedStrings.SWITCHING_TO_RUNNING_MODE, _newRunningMode.GetDescriptionFromEnumValue());
    }

    public void ShowError()
    {
        Message = LocalizedStrings.SELF_SERVICE_SWITCH_RUNNING_MODE_ERROR;
        SetStatusIcon(ERROR_ICON_NAME);
    }

    /// <summary>
    /// Uses the mode stored by SetNewRunningMode; if that was never called, the default RunningMode
    /// value is described.
    /// </summary>
    public void ShowSuccess()
    {
        Message = string.Format(LocalizedStrings.SWITCHED_TO_RUNNING_MODE, _newRunningMode.GetDescriptionFromEnumValue());
        SetStatusIcon(SUCCESS_ICON_NAME);
    }

    public void CloseDialog()
    {
        base.CloseDialog();
    }

    void ISwitchRunningModeTransitionPresenterOutput.CloseDialog()
    {
        base.CloseDialog();
    }

    /// <summary>
    /// Called when the window is closing; it cancels the presenter's polling and always allows the
    /// close.
    /// </summary>
    public override bool WindowShouldClose()
    {
        Presenter.CancelPolling();
        return true;
    }
}
