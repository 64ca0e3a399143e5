/*
 * Backs the dialog that offers to grow a workspace volume. The presenter pushes data in through
 * the output interface, and SetCurrentVolumeSizes fills the two current-size labels.
 * SetNewVolumeSize fills the proposed increase and enables the button. SetMaximumUserVolumeSizeUi
 * instead clears that text and disables the button. The increase command forwards to the
 * presenter, and errors appear in a message box that closes the dialog once acknowledged.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.Common;
using WorkSpacesClient.Common.Extensions;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.IncreaseVolumeSizeUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction;
using WorkSpacesClient.Windows.UI;

namespace WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.IncreaseVolumeSizeUseCase;

internal class IncreaseVolumeSizeViewModel
    : DialogViewModelBase<IIncreaseVolumeSizePresenterInput>, IIncreaseVolumeSizePresenterOutput
{
    /// <summary>
    /// Starts false, so the increase button stays disabled until SetNewVolumeSize runs.
    /// </summary>
    private bool _isIncreaseButtonEnabled;
    /// <summary>
    /// Fields marked null! start unset and hold values only after the presenter calls the setters
    /// below.
    /// </summary>
    private string _currentRootVolumeSize = null!;
    private string _currentUserVolumeSize = null!;
    private string _newUserVolumeSize = null!;
    private string _currentRootVolumeSizeStr = null!;
    private string _currentUserVolumeSizeStr = null!;
    private string _increaseVolumeSizeStr = null!;
    private string _increaseVolumeSizeMessage = null!;
    private string _amazonPricingUrlDisplay = null!;

    public override string DialogTitle =>
        LocalizedStrings.INCREASE_VOLUME_SIZE_DIALOG_TITLE;

    public IncreaseVolumeSizeViewModel()
    {
        CancelCommand = new RelayCommand(CloseDialog);
        IncreaseVolumeSizeCommand = new RelayCommand(IncreaseVolumeSize);
    }

    public RelayCommand CancelCommand { get; }
    public RelayCommand IncreaseVolumeSizeCommand { get; }

    public bool IsIncreaseButtonEnabled
    {
        get => _isIncreaseButtonEnabled;
        set => SetProperty(ref _isIncreaseButtonEnabled, value);
    }

    public string CurrentRootVolumeSizeStr
    {
        get => _currentRootVolumeSizeStr;
        set => SetProperty(ref _currentRootVolumeSizeStr, value);
    }

    public string CurrentUserVolumeSizeStr
    {
        get => _currentUserVolumeSizeStr;
        set => SetProperty(ref _currentUserVolumeSizeStr, value);
    }

    public string IncreaseVolumeSizeStr
    {
        get => _increaseVolumeSizeStr;
        set => SetProperty(ref _increaseVolumeSizeStr, value);
    }

    public string IncreaseVolumeSizeMessage
    {
        get => _increaseVolumeSizeMessage;
        set => SetProperty(ref _increaseVolumeSizeMessage, value);
    }

    public string AmazonPricingUrlDisplay
    {
        get => _amazonPricingUrlDisplay;
        set => SetProperty(ref _amazonPricingUrlDisplay, value);
    }

    public string AmazonPricingUrl => "https://cloud-desktop.example/pricing/";

    /// <summary>
    /// The raw sizes are kept in fields and also formatted into the C and D drive labels through
    /// their localized format strings.
    /// </summary>
    public void SetCurrentVolumeSizes(string currentRootVolumeSize, string currentUserVolumeSize)
    {
        _currentRootVolumeSize = currentRootVolumeSize;
        _currentUserVolumeSize = currentUserVolumeSize;
        CurrentRootVolumeSizeStr = string.Format(LocalizedStrings.SELF_SERVICE_CHANGE_VOLUME_C_DRIVE, currentRootVolumeSize);
        CurrentUserVolumeSizeStr = string.Format(LocalizedStrings.SELF_SERVICE_CHANGE_VOLUME_D_DRIVE, currentUserVolumeSize);
    }

    /// <summary>
    /// The box has only an OK button, so acknowledging the error closes the dialog as well.
    /// </summary>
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
    /// Public so IncreaseVolumeSizeCommand can wrap it; the request itself is handled by the
    /// presenter.
    /// </summary>
    public void IncreaseVolumeSize()
    {
        Presenter.IncreaseVolumeSize();
    }

    /// <summary>
    /// The explicit implementation lets the presenter close the dialog through its output
    /// interface, which reaches the base class CloseDialog.
    /// </summary>
    void IIncreaseVolumeSizePresenterOutput.CloseDialog()
    {
        CloseDialog();
    }

    /// <summary>
    /// Example: the arguments D, 50 and 100 fill placeholders 0, 1 and 2 of the localized format.
    /// The explanation and pricing link text are set alongside, and the increase button becomes
    /// enabled.
    /// </summary>
    public void SetNewVolumeSize(string driveToIncrease, string oldVolumeSizeInGib, string newVolumeSizeInGib)
    {
        IncreaseVolumeSizeStr = string.Format(LocalizedStrings.INCREASE_VOLUME_SIZE_TO_NEW_SIZE, driveToIncrease, oldVolumeSizeInGib, newVolumeSizeInGib);
        IncreaseVolumeSizeMessage = LocalizedStrings.INCREASE_VOLUME_SIZE_MESSAGE;
        AmazonPricingUrlDisplay = LocalizedStrings.AMAZON_WORKSPACES_PRICING;
        IsIncreaseButtonEnabled = true;
    }

    /// <summary>
    /// Used when the user volume cannot grow further. The limit message replaces the explanation,
    /// and the size and link text are emptied. The button is disabled so IncreaseVolumeSize cannot
    /// be triggered from it.
    /// </summary>
    public void SetMaximumUserVolumeSizeUi()
    {
        IncreaseVolumeSizeMessage = LocalizedStrings.INCREASE_FROM_MAXIMUM_VOLUME_SIZE_MESSAGE;
        IncreaseVolumeSizeStr = "";
        AmazonPricingUrlDisplay = "";
        IsIncreaseButtonEnabled = false;
    }
}
