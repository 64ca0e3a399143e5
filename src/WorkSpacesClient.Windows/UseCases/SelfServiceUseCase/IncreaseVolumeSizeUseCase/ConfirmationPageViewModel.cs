/*
 * Holds the text of the confirmation page shown after a volume size increase is requested. The
 * router has the dialog service create it and calls SetData, which fills eight bound lines. They
 * are a formatted summary of the drive with its old and new sizes, two fixed messages, and five
 * bullet items. The only command closes the dialog, and nothing in this class calls back into the
 * presenter.
 */
using System;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.IncreaseVolumeSizeUseCase;
using WorkSpacesClient.Windows.UI;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.Common.Services.Localization;

namespace WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.IncreaseVolumeSizeUseCase;
public class ConfirmationPageViewModel : DialogViewModelBase<IConfirmationPagePresenterInput>, IConfirmationPagePresenterOutput
{

    public RelayCommand CloseCommand { get; }
    public ConfirmationPageViewModel()
    {
        CloseCommand = new RelayCommand(CloseDialog);
    }

    public override string DialogTitle =>
        LocalizedStrings.INCREASE_VOLUME_SIZE_DIALOG_TITLE;

    private string _line1;
    public string Line1 { get => _line1; set => SetProperty(ref _line1, value); }
    private string _line2;
    public string Line2 { get => _line2; set => SetProperty(ref _line2, value); }
    private string _line3;
    public string Line3 { get => _line3; set => SetProperty(ref _line3, value); }
    private string _line4;
    public string Line4 { get => _line4; set => SetProperty(ref _line4, value); }
    private string _line5;
    public string Line5 { get => _line5; set => SetProperty(ref _line5, value); }
    private string _line6;
    public string Line6 { get => _line6; set => SetProperty(ref _line6, value); }
    private string _line7;
    public string Line7 { get => _line7; set => SetProperty(ref _line7, value); }
    private string _line8;
    public string Line8 { get => _line8; set => SetProperty(ref _line8, value); }

    /// <summary>
    /// Each call overwrites all eight lines, so a repeated call replaces the text. The sizes arrive
    /// as already formatted strings and are not parsed or checked here.
    /// </summary>
    public void SetData(IncreaseVolumeSizePresenter.DriveToIncrease driveToIncrease, string oldVolumeSizeInGib, string newVolumeSizeInGib)
    {
        // The drive enum's name fills placeholder 0 of the localized format, and the old and new
        // sizes fill placeholders 1 and 2.
        Line1 = String.Format(LocalizedStrings.INCREASING_VOLUME_SIZE_STRING_FORMAT, driveToIncrease.ToString(), oldVolumeSizeInGib, newVolumeSizeInGib);
        Line2 = LocalizedStrings.PROCESS_TAKE_AN_HOUR;
        Line3 = LocalizedStrings.INCREASE_VOLUME_SIZE_CONTINUE_OPERATION_MESSAGE;
        // Line4 through Line8 share a leading bullet with surrounding spaces so they read as a
        // list.
        Line4 = " • " + LocalizedStrings.CHANGING_YOUR_COMPUTE_TYPE;
        Line5 = " • " + LocalizedStrings.REBUILDING_YOUR_WORKSPACE;
        Line6 = " • " + LocalizedStrings.RESTARTING_YOUR_WORKSPACE;
        Line7 = " • " + LocalizedStrings.INCREASING_YOUR_DISK_SIZE;
        Line8 = " • " + LocalizedStrings.SWITCHING_YOUR_RUNNING_MODE;
    }
}
