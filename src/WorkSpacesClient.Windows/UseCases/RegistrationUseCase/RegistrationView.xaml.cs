/*
 * Drives the registration screen, where the user types a registration code or picks a saved one.
 * RegistrationViewModel gets saved registrations, branding assets and errors from its presenter
 * through the output interface and turns them into bindable properties. It sends the chosen code
 * back through Presenter.SubmitRegistration. The view subscribes to the view model once it becomes
 * the data context. When error visibility changes, the view announces the error text to assistive
 * technology and focuses it. A registrationState field, shared by the register command and the
 * error methods, keeps Register from running while a submission is in progress.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.Services.Metrics;
using WorkSpacesClient.Common.UseCases.RegistrationUseCase;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.Windows.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using WorkSpacesClient.Common.Helpers;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;

namespace WorkSpacesClient.Windows.UseCases.RegistrationUseCase
{
    public partial class RegistrationView : UserControl
    {
        public RegistrationView()
        {
            InitializeComponent();
            // The handler runs on every data context change, so it can hook up whichever
            // RegistrationViewModel gets assigned.
            this.DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a RegistrationViewModel is hooked up; any other data context value is ignored.
            if (e.NewValue is RegistrationViewModel vm)
            {
                vm.PropertyChanged += RegistrationViewModel_PropertyChanged;
            }
        }

        private void RegistrationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the error visibility change is handled. Among the view model's setters shown,
            // only ErrorTextVisibility calls OnPropertyChanged, which raises the class's own
            // PropertyChanged event that this view subscribes to.
            if (e.PropertyName == "ErrorTextVisibility")
            {
                // The automation peer may be null, hence the null-conditional call.
                // LiveRegionChanged lets screen readers read the updated error text, and Focus
                // moves keyboard focus to it. This runs both when the error is shown and when it
                // is hidden.
                var peer = UIElementAutomationPeer.CreatePeerForElement(RegErrorTextBlock);
                peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
                RegErrorTextBlock.Focus();
            }
        }
    }

    public class RegistrationCodeDescriptor
    {
        public string Description { get; set; }

        public string RegCode { get; set; }

        /// <summary>
        /// Returning Description makes controls that display items through ToString show the
        /// friendly text instead of the code.
        /// </summary>
        public override string ToString() {
            return Description;
        }
    }

    public class RegistrationViewModel : WindowsViewModelBase<IRegistrationPresenterInput>, IRegistrationPresenterOutput
    {
        private readonly IDevice _device;
        private ObservableCollection<RegistrationCodeDescriptor> _registrationData;
        private RegistrationCodeDescriptor _selectedItem;
        private string _logoPath;
        private string _errorText;
        private string _registerButtonText;
        private string _introText;
        private string _registrationInputText;
        private bool _isClientUpdateBannerVisible;
        private string _primaryLabel;
        private string _secondaryLabel;
        private string _releaseNotesButtonText;
        /// <summary>
        /// Records whether the main window has already been grown by 60 for the update banner, so
        /// each grow is matched by at most one shrink.
        /// </summary>
        private bool _hasAdjustedWindowHeight;
        private Visibility _aliasIntroTextVisibility;
        private Visibility _errorTextVisibility;
        private Visibility _placeHolderVisibility;
        /// <summary>
        /// Set by OnRegisterClicked and ShowErrorWithRetry, and read by _isRegisterButtonEnabled to
        /// gate the Register command.
        /// </summary>
        private RegistrationState registrationState;
        private const string DEFAULT_LOGO_NAME = "workspaces-branded-logo-desktop@1x.png";
        private const string WINDOWS_RELNOTES_LINK =
            "https://docs.bellatia.amazon.com/workspaces/latest/userguide/amazon-workspaces-windows-client.html#windows-release-notes";
        public event PropertyChangedEventHandler PropertyChanged;
        
        
        public RegistrationViewModel(IDevice device)
        {
            _device = device;
            _isClientUpdateBannerVisible = false;
            _hasAdjustedWindowHeight = false;
            // Defaults are set before SetLocalizedStrings runs. With no selection yet, the button
            // text resolves to Register.
            InitializeDefaultValues();
            InitializeCommands();
            SetLocalizedStrings();
        }
        
        enum RegistrationState
        {
            NotStarted,
            Started,
            Completed
        }

        public ICommand RegisterCommand { get; private set; }
        public ICommand DropDownClosedCommand { get; private set; }

        public ICommand DismissBannerCommand { get; private set; }

        /// <summary>
        /// Static and rebuilt on every read: each access returns a new RelayCommand that opens the
        /// release notes link through the shell.
        /// </summary>
        public static ICommand OpenReleaseNotesCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // Off Windows the command does nothing. A failure to launch the link is
                        // logged, not thrown.
                        if (!OperatingSystem.IsWindows()) return;
                        Process.Start(new ProcessStartInfo()
                        {
                            FileName = WINDOWS_RELNOTES_LINK,
                            UseShellExecute = true
                        });
                    }
                    catch(Exception e)
                    {
                        Log.Error("Unable to open release notes link due to: {0}", e.Message);
                    }
                });
            }
        }
        
        public ObservableCollection<RegistrationCodeDescriptor> RegistrationData 
        { 
            get => _registrationData;
            set
            {
                SetProperty(ref _registrationData, value);
                // A non-empty list selects its first entry. Through SelectedItem, that hides any
                // error and makes the button read Continue. A null or empty list leaves
                // SelectedItem as it was.
                if (value != null && value.Any())
                {
                    SelectedItem = value[0];
                }
            }
        }
        
        public RegistrationCodeDescriptor SelectedItem 
        { 
            get => _selectedItem;
            set {
                SetProperty(ref _selectedItem, value);
                // Every selection change hides a visible error before the button text is
                // recomputed for the new item.
                ErrorTextVisibility = Visibility.Hidden;
                UpdateRegisterButtonText(value);
            }
        }
        
        public string LogoPath
        {
            get => _logoPath;
            set => SetProperty(ref _logoPath, value);
        }
        
        public string ErrorText
        {
            get => _errorText;
            set => SetProperty(ref _errorText, value);
        }
        
        public string RegisterButtonText
        {
            get => _registerButtonText;
            set => SetProperty(ref _registerButtonText, value);
        }
        
        public string IntroText
        {
            get => _introText;
            set => SetProperty(ref _introText, value);
        }
        
        public Visibility AliasIntroTextVisibility 
        {
            get => _aliasIntroTextVisibility;
            set => SetProperty(ref _aliasIntroTextVisibility, value);
        }
        
        public Visibility ErrorTextVisibility { 
            get {
                return _errorTextVisibility;
            }
            set {
                SetProperty(ref _errorTextVisibility, value);
                // Raises this class's own PropertyChanged event besides whatever SetProperty
                // raises. RegistrationView listens to that event.
                OnPropertyChanged(nameof(ErrorTextVisibility));
            } 
        }
        
        public string RegistrationInputText 
        {
            get => _registrationInputText;
            set 
            {
                // The comparison must run before SetProperty stores the value; afterwards it would
                // always see equal strings. Typing a different code hides the error and resets the
                // button to Register, replacing a Continue chosen from the list.
                if (!value.Equals(_registrationInputText))
                {
                    ErrorTextVisibility = Visibility.Hidden;
                    RegisterButtonText = LocalizedStrings.REGISTER_BUTTON_TEXT_REGISTER;
                }
                SetProperty(ref _registrationInputText, value);
                UpdatePlaceholderVisibility(value);
            } 
        }
        
        public Visibility PlaceHolderVisibility 
        { 
            get => _placeHolderVisibility;
            set => SetProperty(ref _placeHolderVisibility, value);
        }
        
        public string PrimaryLabel {
            get => _primaryLabel;
            set => SetProperty(ref _primaryLabel, value);
        }

        public string SecondaryLabel {
            get => _secondaryLabel;
            set => SetProperty(ref _secondaryLabel, value);
        }

        public string ReleaseNotesButtonText {
            get => _releaseNotesButtonText;
            set => SetProperty(ref _releaseNotesButtonText, value);
        }
                
        public bool IsClientUpdateBannerVisible 
        {
            get => _isClientUpdateBannerVisible;
            set => SetProperty(ref _isClientUpdateBannerVisible, value);
        }
        
        /// <summary>
        /// Serves as RegisterCommand's can-execute check: false for empty or whitespace input and
        /// while the state is Started. Example: input "  " gives false; input "abc" with state
        /// Completed gives true.
        /// </summary>
        private bool _isRegisterButtonEnabled =>
            !string.IsNullOrWhiteSpace(_registrationInputText) && registrationState != RegistrationState.Started;

        public void SetRegistrationList(IEnumerable<RegistrationPersistenceDto> registrations)
        {
            AliasIntroTextVisibility = Visibility.Hidden;
            // Each saved registration becomes a descriptor. Description holds its custom display
            // text and RegCode holds the code sent on submit. Assigning RegistrationData selects
            // the first entry.
            RegistrationData = new ObservableCollection<RegistrationCodeDescriptor>(registrations.Select(r=>
            new RegistrationCodeDescriptor
            {
                Description = r.CustomRegistrationData(),
                RegCode = r.RegistrationCode
            }));
            // The alias hint stays hidden for zero or one registration. With two or more it shows
            // only if none has a custom description. Example: three entries with no descriptions
            // give Visible; if one of them is described, the hint is Hidden.
            if(registrations.Count() >= 2)
            {
                AliasIntroTextVisibility = (registrations.Any(rc => !string.IsNullOrEmpty(rc.CustomDescription))) ? Visibility.Hidden : Visibility.Visible;
            }
            ChangeStringAccordingToRegList();
        }
        
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void RefreshRegistrationList()
        {
            // LanguageChanged calls this so the presenter repopulates the code list after a
            // language switch.
            Presenter.PopulateRegistrationCodeList();
        }
        
        public async Task RegisterWithRegCodeAsync(string regCode)
        {
            // The code goes into the input box first so the screen shows what is being submitted.
            RegistrationInputText = regCode;
            await Presenter.SubmitRegistration(regCode).ConfigureAwait(false);
        }
        public void SetWsAssets(PlatformWsAssetsDto assets, ClientBrandingDto cobrandingDto)
        {
            // Branding from the customization response wins over platform assets. If both are
            // null, LogoPath keeps its current value.
            if (cobrandingDto != null) // Customization Service from Common
            {
                Metric.Emit(Operation.DirectoryRegistration, MetricName.CustomizationServiceGQLResponseReceived, 1);
                // Uses the Windows logo URL when it is non-empty; otherwise uses the default logo
                // in the Assets folder under the application's base directory.
                LogoPath = !string.IsNullOrEmpty(cobrandingDto.DeviceTypeWindows?.LogoUrl) ? 
                    cobrandingDto.DeviceTypeWindows.LogoUrl : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", DEFAULT_LOGO_NAME);
            }
            else if (assets != null)
            {
                // The metric is emitted only for co-branded assets, but the asset logo path is
                // applied either way.
                if (assets.IsCoBranded)
                {
                    Metric.Emit(Operation.DirectoryRegistration, MetricName.PDCCobrandingResponseReceived, 1);
                }
                LogoPath = assets.WorkSpaceBrandedUrlFullPath;
            } 
        }

        public void SetClientUpdateBannerVisibility(bool isClientUpdateBannerVisible)
        {
            IsClientUpdateBannerVisible = isClientUpdateBannerVisible;
            // The window height follows the flag, so dismissing the banner shrinks the window that
            // showing it grew.
            AdjustMainWindowHeight(isClientUpdateBannerVisible);
        }

        public void LanguageChanged(object sender, EventArgs args)
        {
            // The intro text is chosen from the current list first. Then the list is repopulated,
            // and the button and banner strings are re-read in the new language.
            ChangeStringAccordingToRegList();
            RefreshRegistrationList();
            SetLocalizedStrings();
        }
        
        private void InitializeDefaultValues()
        {
            // The backing field starts null, so this counts as a change: the setter also hides the
            // error and shows the placeholder.
            RegistrationInputText = string.Empty;
            RegisterButtonText = LocalizedStrings.REGISTER_BUTTON_TEXT_REGISTER;
            ErrorTextVisibility = Visibility.Hidden;
            PlaceHolderVisibility = Visibility.Visible;
        }
        
        private void InitializeCommands()
        { 
            // RegisterCommand runs only while _isRegisterButtonEnabled holds. The dismiss command
            // goes through SetClientUpdateBannerVisibility so the window height is restored as
            // well.
            RegisterCommand = new RelayCommand(OnRegisterClicked, () => _isRegisterButtonEnabled);
            DropDownClosedCommand = new RelayCommand(OnDropDownClosed);
            DismissBannerCommand = new RelayCommand(() => SetClientUpdateBannerVisibility(false));
        }
        
        private void SetLocalizedStrings()
        {
            UpdateRegisterButtonText(SelectedItem);
            // The primary banner label is built from the device's product version.
            PrimaryLabel = LocalizationHelper.GetUpdateBannerPrimaryLabel(_device.ProductVersion);
            SecondaryLabel = LocalizationHelper.GetUpdateBannerSecondaryLabel();
            ReleaseNotesButtonText = LocalizationHelper.GetUpdateBannerReleaseNotesButtonText();
        }
        
        private void UpdateRegisterButtonText(RegistrationCodeDescriptor selectedItem)
        {
            // Continue appears only when the selected item has the same RegCode as the list's
            // first entry. Any other item, no selection, or no list gives Register. Example: with
            // list [A, B], selecting B gives Register.
            RegisterButtonText = (selectedItem != null && _registrationData != null && _registrationData.Any() && selectedItem.RegCode.Equals(_registrationData[0].RegCode))
                ? LocalizedStrings.REGISTER_BUTTON_TEXT_CONTINUE
                : LocalizedStrings.REGISTER_BUTTON_TEXT_REGISTER;
        }
        
        private void UpdatePlaceholderVisibility(string value)
        {
            PlaceHolderVisibility = string.IsNullOrEmpty(value) ? Visibility.Visible : Visibility.Collapsed;
        }
        
        private async void OnRegisterClicked()
        {
            bool isRegCodeSelected = false;
            // Marking Started first disables the command, through _isRegisterButtonEnabled, while
            // the submission is awaited.
            registrationState = RegistrationState.Started;
            try
            {
                // If the input still matches the selected entry's Description exactly, case
                // included, the stored RegCode is submitted instead of the displayed text.
                // Example: entry "Office" with code ABC and input "Office" sends ABC; input
                // "office" sends "office" as typed.
                if(SelectedItem != null && SelectedItem.Description.Equals(RegistrationInputText, StringComparison.Ordinal))
                {
                    isRegCodeSelected = true;
                    await Presenter.SubmitRegistration(SelectedItem.RegCode);
                }
                else 
                {
                    await Presenter.SubmitRegistration(RegistrationInputText);
                }
                // The window shrinks back only when the submission returns without throwing.
                AdjustMainWindowHeight(false);
            }
            catch (Exception e)
            {
                Log.Error("Error while submitting RegCode {0}", e.Message);
                registrationState = RegistrationState.NotStarted;
            }
            registrationState = RegistrationState.Completed;
            // The metric records 1 when a saved entry was submitted and 0 when typed text was.
            Metric.Emit(Operation.DirectoryRegistration, MetricName.RegCodeSelected, isRegCodeSelected ? 1 : 0);
        }
        
        private void OnDropDownClosed()
        {
            // Closing the drop-down copies the chosen entry's Description into the input, which is
            // how OnRegisterClicked recognizes a list choice. With no selection, the input is
            // cleared.
            RegistrationInputText = SelectedItem?.Description ?? string.Empty;
        }
        
        private void AdjustMainWindowHeight(bool isBannerVisible)
        {
            try
            {
                var window = Application.Current?.MainWindow;
                if(window == null) return;
                // Grows by 60 only if not already grown, and shrinks only if grown, so repeated
                // calls with the same value change nothing. Example: height 500 with the banner
                // shown becomes 560; showing it again stays at 560; hiding it returns to 500.
                if(isBannerVisible && !_hasAdjustedWindowHeight)
                {
                    window.Height += 60;
                    _hasAdjustedWindowHeight = true;
                }
                else if(!isBannerVisible && _hasAdjustedWindowHeight)
                {
                    window.Height -= 60;
                    _hasAdjustedWindowHeight = false;
                }
            }
            catch (Exception e)
            {
                Log.Error("Unable to adjust window height due to: {0}", e.Message);
            }
        }

        private void ChangeStringAccordingToRegList()
        {
            // Two or more entries pick the intro for existing codes. A null, empty or single-entry
            // list picks the default intro.
            if(RegistrationData?.Count() >= 2)
            {
                IntroText = LocalizedStrings.REGISTRATION_PAGE_EXISTING_REG_CODE_INTRO_MSG;
            }
            else
            {
                IntroText = LocalizedStrings.REGISTRATION_PAGE_INTRO_MSG;
            }
        }
        
        public void ShowErrorWithoutRetry(string localizedMessage)
        {
            ErrorText = localizedMessage;
            ErrorTextVisibility = Visibility.Visible;
        }

        public void ShowErrorWithRetry(string localizedMessage)
        {
            // Resetting to NotStarted lets the Register command run again. ShowErrorWithoutRetry
            // leaves the state as it is.
            registrationState = RegistrationState.NotStarted;
            ErrorText = localizedMessage;
            ErrorTextVisibility = Visibility.Visible;
        }
        
    }
}
