/*
 * Backs a dialog where the user picks a new compute type. The presenter supplies the available
 * types and the current one through SetComputeTypeList. The view model builds one option per type
 * and selects the one whose short form equals the current type. Update is enabled only while the
 * selection's Display differs from the current type; clicking it passes the selection to the
 * presenter, and Cancel closes the dialog.
 */
using WorkSpacesClient.Windows.UI;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.ChangeComputeTypeUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.WindowsCommon.Infrastructure;
using System.Windows;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.ComputeTypeService.ChangeWorkspaceComputeTypeService;

namespace WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.ChangeComputeTypeUseCase
{
    public partial class ChangeComputeTypeView : UserControl
    {
        public ChangeComputeTypeView()
        {
            InitializeComponent();
        }
    }

    internal class ChangeComputeTypeViewModel :
        DialogViewModelBase<IChangeComputeTypePresenterInput>, IChangeComputeTypePresenterOutput
    {
        public override string DialogTitle => LocalizedStrings.CHANGE_COMPUTE_TYPE_DIALOG_TITLE;

        public RelayCommand CancelCommand { get; }
        public RelayCommand UpdateCommand { get; }

        public RelayCommand<string> RequestNavigateCommand { get; }

        public ChangeComputeTypeViewModel()
        {
            // Options must exist before SetComputeTypeList runs, because that method adds to the
            // collection rather than replacing it.
            Options = new ObservableCollection<ComputeTypeOption>();
            CancelCommand = new RelayCommand(CloseDialog);
            UpdateCommand = new RelayCommand(ChangeComputeType);
            RequestNavigateCommand = new RelayCommand<string>(HyperlinkRequestNavigate);
        }

        private string _currentComputeType;

        public string CurrentComputeType
        {
            get => _currentComputeType;
            set => SetProperty(ref _currentComputeType, value);
        }

        private ObservableCollection<ComputeTypeOption> _options;
        private ComputeTypeOption _selectedOption;
        private bool _isUpdateButtonEnabled;

        public bool IsUpdateButtonEnabled
        {
            get => _isUpdateButtonEnabled;
            set => SetProperty(ref _isUpdateButtonEnabled, value);
        }

        public string AmazonPricingUrl => "https://bellatia.amazon.com/workspaces/pricing/";

        public ObservableCollection<ComputeTypeOption> Options
        {
            get => _options;
            set => SetProperty(ref _options, value);
        }

        public ComputeTypeOption SelectedOption
        {
            get => _selectedOption;
            set
            {
                SetProperty(ref _selectedOption, value);
                // Selecting the option that matches the current type disables Update again.
                IsUpdateButtonEnabled = CurrentComputeType != _selectedOption.Display;
            }
        }

        public void SetComputeTypeList(List<string> computeTypeList, string currentComputeType)
        {
            // The list is logged as quoted, comma-separated values.
            Log.Debug("SetComputeTypeList parameter computeType list: [\"{0}\"]", string.Join("\", \"", computeTypeList.ToArray()));
            Log.Debug("SetComputeTypeList parameter currentComputeType: \"{0}\"", currentComputeType);

            // Set before the loop, because each option's selection and the Update button state are
            // compared against it.
            CurrentComputeType = currentComputeType;

            computeTypeList.ForEach(i =>
            {
                // Matching uses the presenter's short form of each type, not the full string. If
                // several types share the current short form, the last one stays selected.
                var isSelected = Presenter.GetShortComputeType(i) == CurrentComputeType;

                var computeTypeOption =
                    new ComputeTypeOption(i, Presenter.GetShortComputeType(i), Presenter.GetComputeTypeDescription(i),
                        isSelected);

                Options.Add(computeTypeOption);

                if (isSelected)
                {
                    SelectedOption = computeTypeOption;
                }
            });
        }


        public void ShowErrorWithoutRetry(string localizedMessage)
        {
            // Shows a modal error box with only an OK button and no caption.
            MessageBox.Show(localizedMessage, null, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ShowErrorWithRetry(string localizedMessage)
        {
            // Both error paths behave alike: the retry variant shows the same message box.
            ShowErrorWithoutRetry(localizedMessage);
        }

        private void ChangeComputeType()
        {
            Presenter.ChangeComputeType(SelectedOption.ToString());
        }

        /// <summary>
        /// Explicit interface implementation, so the presenter can close the dialog through its
        /// output interface using the base class's CloseDialog.
        /// </summary>
        void IChangeComputeTypePresenterOutput.CloseDialog()
        {
            CloseDialog();
        }

        private void HyperlinkRequestNavigate(string url)
        {
            // The hyperlink's URL, such as the pricing link, is handed to
            // WindowsDevice.ExecuteUrl.
            WindowsDevice.ExecuteUrl(url);
        }
    }
}
