/*
 * Drives the registration management dialog, where saved registrations are listed, renamed, given
 * a remember-me setting or removed. The presenter fills it through PopulateRegistrationList and
 * PopulateSaveRegistration; DTOs are kept in _cachedRegistrations and mirrored index for index by
 * the RegistrationData rows, so edits and removals touch both at the same index. Changing
 * RegistrationsSelectedIndex loads that entry into the right-side fields and starts an
 * asynchronous remote lookup. Two flags gate SaveCommand and RemoveCommand; removal and closing
 * with unsaved changes each open a modal window bound to this view model, whose commands close it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.RegistrationUseCase.RegistrationManagementUseCase;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.Windows.UI;

namespace WorkSpacesClient.Windows.UseCases.RegistrationManagementUseCase
{
    /// <summary>
    ///     RegistrationManagementView.xaml 的互動邏輯
    /// </summary>
    public partial class RegistrationManagementView : UserControl
    {
        public RegistrationManagementView()
        {
            InitializeComponent();
        }
    }

    internal class RegistrationManagementViewModel
        : DialogViewModelBase<IRegistrationManagementPersenterInput>, IRegistrationManagementPresenterOutput
    {
        /// <summary>
        /// Source DTOs in display order; index i here must describe row i of _registrationDataList,
        /// since both are read and removed by the same index.
        /// </summary>
        private List<RegistrationPersistenceDto>                      _cachedRegistrations = new();
        private CloseDialogWithouSavingView                           _closeDialogWithoutSavingView;
        /// <summary>
        /// Written by the three close-prompt commands while that modal window is open, then read by
        /// WindowShouldClose after ShowDialog returns.
        /// </summary>
        private bool                                                  _closeCanceled;
        private RemovalConfirmationView                            _removalConfirmationView;
        private ObservableCollection<RegistrationData> _registrationDataList;
        private string                                                _customeDescriptionText;
        private bool                                                  _saveRegistration;
        private bool                                                  _keepMeLoginVisbility;
        private bool                                                  _isRememberMeChecked;
        private bool                                                  _rightSideVisibility;
        private int                                                   _registrationsSelectedIndex;
        private RegistrationData                   _selectedRegistrationData;
        private string                                                _registrationListViewHeaderText;
        private bool                                                  _isSaveEnabled;
        private bool                                                  _isRemoveEnabled;
        /// <summary>
        /// Composed just before the removal window opens so its binding can read the message; it
        /// raises no change notification.
        /// </summary>
        public string removeWarningText { get; set; }

        /// <summary>
        /// Each read of these command properties builds a new RelayCommand bound to the matching
        /// handler.
        /// </summary>
        public ICommand RemovalCanceledCommand => new RelayCommand(RemovalCanceled);

        public ICommand RemovalConfirmedCommand => new RelayCommand(RemovalConfirmed);

        public ICommand SaveConfirmedCommand => new RelayCommand(SaveConfirmed);

        public ICommand SaveDeniedCommand => new RelayCommand(SaveDenied);

        public ICommand CloseCanceledCommand => new RelayCommand(CloseCanceled);

        public ObservableCollection<RegistrationData> RegistrationDataList
        {
            get => _registrationDataList;
            set => SetProperty(ref _registrationDataList, value);
        }

        public string CustomeDescriptionText
        {
            get => _customeDescriptionText;
            set
            {
                // Any assignment marks unsaved changes, including the one made when a selection
                // loads its text; the selection setter clears the flag again right after.
                _isSaveEnabled = true;
                SetProperty(ref _customeDescriptionText, value);
            }
        }

        public bool SaveRegistration
        {
            get => _saveRegistration;
            set
            {
                // Turning the option off only prompts when it was on; answering No returns before
                // the field changes, so the option stays on and nothing is sent to the presenter.
                if (!value)
                {
                    if (_saveRegistration)
                    {
                        // User doesn't want to save registrations. Prompt warn that we are going to remove all existing
                        // registrations.
                        if (MessageBox.Show(LocalizedStrings.DISABLE_REMEMBER_REGISTRATION_CONFIRMATION_MESSAGE, LocalizedStrings.CONFIRMATION_DIALOG_TITLE,
                            MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                            Presenter.SaveSaveRegistration(false);
                        else // User change his/her mind, quit.
                            return;
                    }
                }
                else
                {
                    // Turning it on always persists, even when it was already on, as when
                    // PopulateSaveRegistration loads a stored true.
                    Presenter.SaveSaveRegistration(true);
                }

                SetProperty(ref _saveRegistration, value);

                // With an empty list the header depends on this value, so it is refreshed after
                // every accepted change.
                SetRegistrationListHeaderTitle();
            }
        }

        public bool KeepMeLoginVisbility
        {
            get => _keepMeLoginVisbility;
            set => SetProperty(ref _keepMeLoginVisbility, value);
        }

        public bool IsRememberMeChecked
        {
            get => _isRememberMeChecked;
            set => SetProperty(ref _isRememberMeChecked, value);
        }

        public bool RightSideVisibility
        {
            get => _rightSideVisibility;
            set => SetProperty(ref _rightSideVisibility, value);
        }

        /// <summary>
        /// Order matters here: the new entry's text is loaded, the row being left is reset from the
        /// cache, the flags are set, and only then is the index stored, because the remote lookup
        /// reads the stored index.
        /// </summary>
        public int RegistrationsSelectedIndex
        {
            get => _registrationsSelectedIndex;
            set
            {
                // Update right side registration information display.
                if (value >= 0 && value < _registrationDataList.Count())
                    CustomeDescriptionText = string.IsNullOrEmpty(_cachedRegistrations[value].CustomDescription)
                                             ? ""
                                             : _cachedRegistrations[value].CustomDescription;

                //Update Cards list order, Only if there are items in the list
                if (_registrationsSelectedIndex >= 0 && _registrationsSelectedIndex < _registrationDataList.Count())
                {
                    // Resets the row being left to its cached description, falling back to its
                    // registration code; for example, leaving a row whose cached description is
                    // empty shows its code.
                    var previousCustomDescription = _cachedRegistrations[_registrationsSelectedIndex].CustomDescription;
                    RegistrationDataList[_registrationsSelectedIndex].CustomDescription
                        = string.IsNullOrEmpty(previousCustomDescription)
                              ? _cachedRegistrations[_registrationsSelectedIndex].RegistrationCode
                              : previousCustomDescription;
                }

                if (value >= 0 && value < _registrationDataList.Count())
                {
                    // The first entry cannot be removed from here: index 0 disables Remove, any
                    // later index enables it.
                    _isRemoveEnabled = value != 0;
                    // Cancels the save flag that the CustomeDescriptionText assignment above just
                    // set, since loading a selection is not an edit.
                    _isSaveEnabled = false;

                    IsRememberMeChecked = _cachedRegistrations[value].RememberMeSetting;
                }

                // Stays hidden until the remote lookup for the new selection answers.
                KeepMeLoginVisbility = false;
                SetProperty(ref _registrationsSelectedIndex, value);

                // For an out-of-range index such as -1 the loading steps are skipped, the option
                // stays hidden and no lookup starts.
                SetKeepMeLoginVisibilityFromRemote();
            }
        }

        public RegistrationData SelectedRegistrationData
        {
            get => _selectedRegistrationData;
            set
            {
                // The right-side panel is shown only while a row is selected.
                RightSideVisibility = value is not null;
                SetProperty(ref _selectedRegistrationData, value);
            }
        }

        public string RegistrationListViewHeaderText
        {
            get => _registrationListViewHeaderText;
            set => SetProperty(ref _registrationListViewHeaderText, value);
        }

        public ICommand RemoveCommand { get; }

        public ICommand SaveCommand { get; }

        public ICommand KeepMeLoginCommand { get; }

        public ICommand CloseCommand { get; }

        public override string DialogTitle => LocalizedStrings.REGISTRATION_MANAGEMENT_DIALOG_TITLE;


        public RegistrationManagementViewModel()
        {
            _registrationDataList = new ObservableCollection<RegistrationData>();
            _isSaveEnabled        = false;
            _isRemoveEnabled      = false;
            RightSideVisibility   = false;

            // The flags are plain fields, so these lambdas read their current values each time the
            // command is checked.
            RemoveCommand = new RelayCommand(RemoveRegistrationCode, () =>
                {
                    return _isRemoveEnabled;
                }
                                            );

            SaveCommand = new RelayCommand(SaveRegistrationSetting, () =>
                {
                    return _isSaveEnabled;
                }
                                          );

            KeepMeLoginCommand = new RelayCommand(KeepMeLoginChecked);

            CloseCommand = new RelayCommand(Close);
        }

        /// <summary>
        /// Asks before closing only when there are unsaved changes and remember-me is checked;
        /// otherwise closing proceeds.
        /// </summary>
        public override bool WindowShouldClose()
        {
            if (_isSaveEnabled && _isRememberMeChecked)
            {
                _closeDialogWithoutSavingView             = new CloseDialogWithouSavingView();
                _closeDialogWithoutSavingView.DataContext = this;
                _closeDialogWithoutSavingView.Topmost     = true;
                _closeDialogWithoutSavingView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                // Blocks until SaveConfirmed, SaveDenied or CloseCanceled closes the prompt; only
                // CloseCanceled makes this return false and keep the dialog open.
                _closeDialogWithoutSavingView.ShowDialog();
                return !_closeCanceled;
            }

            return true;
        }

        /// <summary>
        /// Saves before closing the prompt, so the settings are stored by the time
        /// WindowShouldClose lets the dialog close.
        /// </summary>
        public void SaveConfirmed()
        {
            SaveRegistrationSetting();
            _closeCanceled = false;
            _closeDialogWithoutSavingView.Close();
        }

        public void SaveDenied()
        {
            _closeCanceled = false;
            _closeDialogWithoutSavingView.Close();
        }

        public void CloseCanceled()
        {
            _closeCanceled = true;
            _closeDialogWithoutSavingView.Close();
        }

        public void RemoveRegistrationCode()
        {
            // Built from the selected row, so a row must be selected when Remove runs.
            removeWarningText = LocalizedStrings.REMOVE_REGISTRATION_CONFIRMATION_DIALOG_MESSAGE + SelectedRegistrationData.CustomDescription + "-" + SelectedRegistrationData.RegionCode + "?";
            _removalConfirmationView             = new RemovalConfirmationView();
            _removalConfirmationView.DataContext = this;
            _removalConfirmationView.Topmost     = true;
            _removalConfirmationView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            _removalConfirmationView.ShowDialog();
        }

        private void RemovalConfirmed()
        {
            // Removes the same index from both lists so they stay aligned; the selected index
            // itself is not changed here.
            Presenter.RemoveRegistration(SelectedRegistrationData.RegistrationCode);
            _cachedRegistrations.RemoveAt(_registrationsSelectedIndex);
            RegistrationDataList.RemoveAt(_registrationsSelectedIndex);
            // nothing is selected until the user picks another registration
            _isRemoveEnabled = false;
            _isSaveEnabled = false;
            _removalConfirmationView.Close();
        }

        private void RemovalCanceled()
        {
            _removalConfirmationView.Close();
        }

        /// <summary>
        /// Expects a valid selection, since both lists are indexed with RegistrationsSelectedIndex.
        /// </summary>
        public void SaveRegistrationSetting()
        {
            // Update _cachedRegistrations if User made some changes.
            bool isNewRememberMeChecked = _isRememberMeChecked;
            // Read before the cache is overwritten below, so it holds the value from before this
            // save.
            bool isOldRememberMeChecked   = _cachedRegistrations[RegistrationsSelectedIndex].RememberMeSetting;
            // The presenter decides from the old and new values whether the warning box appears;
            // the save continues either way.
            if (Presenter.ShowRememberMeAlert(isOldRememberMeChecked, isNewRememberMeChecked) )
            {
                // If the user has made any changes, show Remember Registration Confirmation Dialog.
                MessageBox.Show(LocalizedStrings.REMEMBER_ME_CHANGED_CONFIRMATION_MESSAGE, LocalizedStrings.CONFIRMATION_DIALOG_TITLE,
                                MessageBoxButton.OK,     MessageBoxImage.Warning);
            }

            _cachedRegistrations[RegistrationsSelectedIndex].CustomDescription = CustomeDescriptionText;
            _cachedRegistrations[RegistrationsSelectedIndex].RememberMeSetting = _isRememberMeChecked;
            // An empty description shows the registration code on the card, matching how
            // PopulateRegistrationList builds rows.
            _registrationDataList[RegistrationsSelectedIndex].CustomDescription
                = string.IsNullOrEmpty(CustomeDescriptionText)
                      ? SelectedRegistrationData.RegistrationCode
                      : CustomeDescriptionText;

            // For the first entry only, the presenter is also given the remember-me value from
            // before this save.
            if (RegistrationsSelectedIndex == 0)
                Presenter.UpdateRememberMeForCurrentSession(isOldRememberMeChecked);

            // Sends the whole updated DTO, then clears the unsaved flag so closing no longer
            // prompts.
            Presenter.SaveRegistrationChange(_cachedRegistrations[RegistrationsSelectedIndex]);
            _isSaveEnabled = false;
        }


        public void Close()
        {
            CloseDialog();
        }

        /// <summary>
        /// Only marks unsaved changes, which enables Save and lets closing prompt.
        /// </summary>
        public void KeepMeLoginChecked()
        {
            _isSaveEnabled = true;
        }

        public void PopulateRegistrationList(IEnumerable<RegistrationPersistenceDto> registrations)
        {
            // Materialized once so the cache and the rows come from the same enumeration.
            var list = registrations.ToList();
            _cachedRegistrations = list;

            // The existing collection is cleared and refilled rather than replaced, so anything
            // bound to it keeps the same instance.
            _registrationDataList.Clear();

            // Every row gets the same InUse text from Presenter.DisplayInUse; ShouldShowInUse
            // decides which row shows it.
            foreach (var registration in list)
                _registrationDataList.Add(new RegistrationData
                {
                    ShouldShowInUse     = false,
                    CustomDescription   = string.IsNullOrEmpty(registration.CustomDescription) ? registration.RegistrationCode : registration.CustomDescription,
                    RegistrationCode    = registration.RegistrationCode,
                    RegionCode          = registration.FriendlyRegionName,
                    InUse               = Presenter.DisplayInUse ? LocalizedStrings.IN_USE : LocalizedStrings.DEFAULT
                });

            // Only the first row shows the in-use marker and is selected; assigning the index runs
            // the selection setter, which loads its fields and starts the remote lookup. An empty
            // list leaves the panel hidden.
            if (list.Any())
            {
                _registrationDataList[0].ShouldShowInUse = true;
                RegistrationsSelectedIndex               = 0;
                RightSideVisibility                      = true;
            }

            SetRegistrationListHeaderTitle();
        }

        /// <summary>
        /// Any saved registration gives the saved title; an empty list gives the no-registration
        /// title when saving is on and the disabled title when it is off.
        /// </summary>
        private void SetRegistrationListHeaderTitle()
        {
            // SaveRegistration's setter also calls this, so a null cache is tolerated.
            if (_cachedRegistrations == null) return;

            if (_cachedRegistrations.Any())
                RegistrationListViewHeaderText = LocalizedStrings.SAVED_REGISTRATION_TITLE;
            else
                RegistrationListViewHeaderText = SaveRegistration
                                              ? LocalizedStrings.NO_REGISTRATION_TITLE
                                              : LocalizedStrings.DISABLE_SAVE_REGISTRATION_TITLE;
        }

        public void PopulateSaveRegistration(bool saveRegistration)
        {
            SaveRegistration = saveRegistration;
        }

        /// <summary>
        /// Empties both lists together so they stay aligned; the selected index is left as it was.
        /// </summary>
        public void ClearRegistrationData()
        {
            RightSideVisibility = false;
            _cachedRegistrations.Clear();
            _registrationDataList.Clear();
            _isSaveEnabled = false;
        }

        /// <summary>
        /// Update Keep Me Login Visibility based on remote data, can be called from multiple places
        /// </summary>
        private async void SetKeepMeLoginVisibilityFromRemote()
        {
            // Skips the lookup when no valid entry is selected, for example at index -1 or with an
            // empty cache.
            if (_registrationsSelectedIndex >= 0 && _registrationsSelectedIndex < _cachedRegistrations.Count())
            {
                // Captured before the await so the answer can be matched to the selection that
                // asked for it.
                var selectedIndex = _registrationsSelectedIndex;
                var visible = await Presenter.GetRemoteRememberMeAdminSetting(_cachedRegistrations[selectedIndex].RegistrationCode);
                // a lookup for an earlier selection may end after the current one's
                if (selectedIndex == _registrationsSelectedIndex)
                {
                    KeepMeLoginVisbility = visible;
                }
            }
        }

        /// <summary>
        ///     Internal wrapper object.
        /// </summary>
        public class RegistrationData
            : ObservableObject
        {
            private string _customDescription;

            public string RegistrationCode { get; set; }

            public string CustomDescription
            {
                get => _customDescription;
                set => SetProperty(ref _customDescription, value);
            }

            public string RegionCode { get; set; }

            /// <summary>
            /// Only CustomDescription raises change notifications; the other properties are plain
            /// auto-properties.
            /// </summary>
            public bool ShouldShowInUse { get; set; }

            public string InUse { get; set; }
        }
    }
}
