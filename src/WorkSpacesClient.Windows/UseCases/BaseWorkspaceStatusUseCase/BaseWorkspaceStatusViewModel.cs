/*
 * Serves as the generic base view model for workspace status screens. It holds bindable text,
 * visibility and command state that the presenter drives through the
 * IBaseWorkspaceStatusPresenterOutput methods, and it turns link and button clicks into presenter
 * navigation calls. Status icons are looked up by resource key in the application resources.
 * Branding data picks the top logo, and cobranding data takes priority over platform assets.
 * StartProgressBar replaces the spinner with a progress bar and a one-second DispatcherTimer that
 * counts down from 90 seconds, then keeps cycling dots after the "starting soon" text.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Application = System.Windows.Application;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.Services.Metrics;
using WorkSpacesClient.Common.UseCases.BaseWorkspaceStatusUseCase;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.UI;
#nullable enable

namespace WorkSpacesClient.Windows.UseCases.BaseWorkspaceStatusUseCase
{
    public class BaseWorkspaceStatusViewModel<T> : WindowsViewModelBase<T>, IBaseWorkspaceStatusPresenterOutput
        where T : class, IBaseWorkspaceStatusPresenterInput
    {
        private string? _username;
        private string? _registrationCode;
        private string? _title;
        private string? _message;
        private string? _contextActionName;
        private string? _reconnectName;
        private string? _cancelName;
        /// <summary>
        /// Action buttons start Hidden, so they keep their layout space until the presenter shows
        /// one.
        /// </summary>
        private Visibility _contextActionVisibility = Visibility.Hidden;
        private Visibility _reconnectVisibility = Visibility.Hidden;
        private Visibility _cancelVisibility = Visibility.Hidden;
        private Visibility _backToPinVisibility = Visibility.Hidden;
        /// <summary>
        /// This field and the other Visibility fields without an initializer start as
        /// Visibility.Visible, which is the enum's zero value.
        /// </summary>
        private Visibility _backToLoginVisibility;
        private Visibility _changeRegistrationVisibility;
        private bool _isStatusIconSpinning = true;
        private ImageSource? _iconImageSource;
        /// <summary>
        /// Seconds left in the countdown, decremented by Timer_Tick. StartCountDown does not reset
        /// it, so a second StartProgressBar call continues from the current count instead of
        /// restarting at 90.
        /// </summary>
        private int _remainingTimeInSeconds = 90;
        private string? _topLogoPath;
        /// <summary>
        /// Only one timer is kept; StartCountDown stops the existing one before replacing it.
        /// </summary>
        private DispatcherTimer? _timer;
        private Visibility _isSpinnerVisible;
        /// <summary>
        /// Position in dotStates, advanced on every tick after the countdown has reached zero and
        /// wrapped with modulo.
        /// </summary>
        private int dotIndex;
        protected const string STATUS_ICON_NAME = "StatusIcon";
        protected const string SUCCESS_ICON_NAME = "SuccessDrawingImage";
        protected const string ERROR_ICON_NAME = "ErrorDrawingImage";
        protected const string NO_NETWORK_ICON_NAME = "NoNetworkDrawingImage";
        protected const string SPINNER_ICON_NAME = "SpinnerDrawingImage";
        protected const string DISCONNECTED_ICON_NAME = "DisconnectedDrawingImage";
        protected const string INFO_ICON_NAME = "InfoDrawingImage";
        private const string DEFAULT_LOGO_NAME = "workspaces-branded-logo-desktop@1x.png";
        /// <summary>
        /// Suffixes cycled once per second after the countdown ends; index 3 yields " . . . ", and
        /// the next tick wraps back to index 0.
        /// </summary>
        private string[] dotStates = [" ", " . ", " . . ", " . . . "];
        private string? _progressBarTextBlock;
        private string? _progressBarUsername;
        private Visibility _isProgressBarVisible = Visibility.Hidden;
        private Visibility _isUsernameVisible;
        private Visibility _isProgressBarTextVisible;
        private Visibility _isRegistrationCodeVisible;
        private string? _progressBarRegistrationCode;
        private double _progressBarValue;

        public RelayCommand? ChangeRegistrationCodeCommand { get; set; } 
        public RelayCommand? BackToPinPageCommand { get; set; }
        /// <summary>
        /// The setter is protected, so only derived status view models can assign the context
        /// action.
        /// </summary>
        public RelayCommand? ContextActionCommand
        {
            get => _contextActionCommand;
            protected set
            {
                SetProperty(ref _contextActionCommand, value);
                OnPropertyChanged(nameof(ContextActionCommand));
            }
        }

        public RelayCommand? ReconnectCommand { get; set; } 
        public RelayCommand? BackToLoginCommand { get; private set; }
        public RelayCommand? CancelCommand 
        {
            get => _cancelCommand;
            set
            {
                SetProperty(ref _cancelCommand, value);
                OnPropertyChanged(nameof(CancelCommand));
            }
        }

        private RelayCommand? _contextActionCommand;
        private RelayCommand? _cancelCommand;

        /// <summary>
        /// The navigation commands exist from construction, so the links work before SetLoginLink
        /// or SetChangeRegistrationLink run. The screen opens with the spinning spinner icon.
        /// </summary>
        public BaseWorkspaceStatusViewModel() 
        {
            ChangeRegistrationCodeCommand = new RelayCommand(ReturnToRegistrationPage);
            BackToLoginCommand = new RelayCommand(ReturnToLoginPage);
            BackToPinPageCommand = new RelayCommand(ReturnToPinPage);
            ReconnectCommand = new RelayCommand(ReturnToReconnectPage);
            IsProgressBarVisible = Visibility.Hidden;
            SetStatusIcon(SPINNER_ICON_NAME, true);
        }
        public string? TopLogoPath
        {
            get => _topLogoPath;
            set
            {
                SetProperty(ref _topLogoPath, value);
                OnPropertyChanged(nameof(TopLogoPath));
            }
        }
        public string? ProgressBarTextBlock
        {
            get => _progressBarTextBlock;
            set
            {
                _progressBarTextBlock = value;
                // Text visibility depends on whether the localized WORKSPACE_START_MESSAGE is
                // empty, not on the value being assigned.
                IsProgressBarTextVisible = string.IsNullOrEmpty(LocalizedStrings.WORKSPACE_START_MESSAGE) ? Visibility.Hidden : Visibility.Visible;
                OnPropertyChanged(nameof(ProgressBarTextBlock));
            }
        }
        public string? ProgressBarUsername
        {
            get => _progressBarUsername;
            set
            {
                _progressBarUsername = value;
                OnPropertyChanged(nameof(ProgressBarUsername));
            }
        }
        public Visibility IsUsernameVisible
        {
            get => _isUsernameVisible;
            set
            {
                _isUsernameVisible = value;
                OnPropertyChanged(nameof(IsUsernameVisible));
            }
        }
        public Visibility IsProgressBarTextVisible
        {
            get => _isProgressBarTextVisible;
            set
            {
                _isProgressBarTextVisible = value;
                OnPropertyChanged(nameof(IsProgressBarTextVisible));
            }
        }
        public Visibility IsRegistrationCodeVisible
        {
            get => _isRegistrationCodeVisible;
            set
            {
                _isRegistrationCodeVisible = value;
                OnPropertyChanged(nameof(IsRegistrationCodeVisible));
            }
        }
        public string? ProgressBarRegistrationCode
        {
            get => _progressBarRegistrationCode;
            set
            {
                _progressBarRegistrationCode = value;
                OnPropertyChanged(nameof(ProgressBarRegistrationCode));
            }
        }
        public double ProgressBarValue
        {
            get => _progressBarValue;
            set
            {
                _progressBarValue = value;
                OnPropertyChanged(nameof(ProgressBarValue));
            }
        }
        public Visibility IsProgressBarVisible
        {
            get => _isProgressBarVisible;
            set
            {
                _isProgressBarVisible = value;
                OnPropertyChanged(nameof(IsProgressBarVisible));
            }
        }
        public Visibility IsSpinnerVisible
        {
            get => _isSpinnerVisible;
            set
            {
                _isSpinnerVisible = value;
                OnPropertyChanged(nameof(IsSpinnerVisible));
            }
        }
        public bool IsStatusIconSpinning
        {
            get => _isStatusIconSpinning;
            set
            {
                SetProperty(ref _isStatusIconSpinning, value);
                OnPropertyChanged(nameof(IsStatusIconSpinning));
            }
        }
        public Visibility ContextActionVisibility
        {
            get => _contextActionVisibility;
            set
            {
                SetProperty(ref _contextActionVisibility, value);
                OnPropertyChanged(nameof(ContextActionVisibility));
            }
        }
        public Visibility ReconnectVisibility
        {
            get => _reconnectVisibility;
            set
            {
                SetProperty(ref _reconnectVisibility, value);
                OnPropertyChanged(nameof(ReconnectVisibility));
            }
        }
        public Visibility BackToLoginVisibility
        {
            get => _backToLoginVisibility;
            set
            {
                SetProperty(ref _backToLoginVisibility, value);
                OnPropertyChanged(nameof(BackToLoginVisibility));
            }
        }
        public Visibility BackToPinVisibility
        {
            get => _backToPinVisibility;
            set
            {
                SetProperty(ref _backToPinVisibility, value);
                OnPropertyChanged(nameof(BackToPinVisibility));
            }
        }

        public Visibility ChangeRegistrationVisibility
        {
            get => _changeRegistrationVisibility;
            set
            {
                SetProperty(ref _changeRegistrationVisibility, value);
                OnPropertyChanged(nameof(ChangeRegistrationVisibility));
            }
        }
        public Visibility CancelVisibility
        {
            get => _cancelVisibility;
            set
            {
                SetProperty(ref _cancelVisibility, value);
                OnPropertyChanged(nameof(CancelVisibility));
            }
        }
        public string? Username
        {
            get => _username;
            set
            {
                SetProperty(ref _username, value);
                // Assigning null or "" hides the username row, and any other value shows it.
                IsUsernameVisible = string.IsNullOrEmpty(_username) ? Visibility.Hidden : Visibility.Visible; 
                OnPropertyChanged(nameof(Username));
            }
        }
        public string? RegistrationCode
        {
            get => _registrationCode;
            set
            {
                SetProperty(ref _registrationCode, value);
                // Same rule as Username: an empty or null code hides the registration code row.
                IsRegistrationCodeVisible = string.IsNullOrEmpty(_registrationCode) ? Visibility.Hidden : Visibility.Visible;
                OnPropertyChanged(nameof(RegistrationCode));
            }
        }
        public string? Title
        {
            get => _title;
            set
            {
                SetProperty(ref _title, value);
                OnPropertyChanged(nameof(Title));
            }
        }
        public string? Message
        {
            get => _message;
            set
            {
                SetProperty(ref _message, value);
                OnPropertyChanged(nameof(Message));
            }
        }
        public string? ContextActionName
        {
            get => _contextActionName;
            set
            {
                SetProperty(ref _contextActionName, value);
                OnPropertyChanged(nameof(ContextActionName));
            }
        }
        public string? ReconnectName
        {
            get => _reconnectName;
            set
            {
                SetProperty(ref _reconnectName, value);
                OnPropertyChanged(nameof(ReconnectName));
            }
        }
        public string? CancelName
        {
            get => _cancelName;
            set
            {
                SetProperty(ref _cancelName, value);
                OnPropertyChanged(nameof(CancelName));
            }
        }
        public ImageSource? IconImageSource
        {
            get => _iconImageSource; 
            set
            {
                SetProperty(ref _iconImageSource, value);
                OnPropertyChanged(nameof(IconImageSource));
            }
        }
        public void SetRegistrationCode(string registrationCode)
        {
            RegistrationCode = registrationCode;
        }
        public void SetUsername(string username)
        {
            Username = username;
        }
        public void ShowErrorWithoutRetry(string localizedMessage)
        {
            SetMessage(localizedMessage);
            // isSpinning defaults to false, so the spinning stops when the error icon replaces the
            // spinner.
            SetStatusIcon(ERROR_ICON_NAME);
        }

        public void ShowErrorWithRetry(string localizedMessage)
        {
            SetMessage(localizedMessage);
            SetStatusIcon(ERROR_ICON_NAME);
        }

        private void ReturnToLoginPage()
        {
            Presenter.NavigateToBeginPreSessionUseCase();
        }

        private void ReturnToPinPage()
        {
            Presenter.NavigateToPinPage();
        }

        private void ReturnToRegistrationPage()
        {
            Presenter.NavigateToRegistrationUseCase();
        }

        private void ReturnToReconnectPage()
        {
            Presenter.NavigateToReconnectUseCase();
        }
        /// <summary>
        /// The spinning flag is set before the lookup, so it changes even when the resource cannot
        /// be found.
        /// </summary>
        protected void SetStatusIcon(string icon_name, bool isSpinning = false)
        {
            IsStatusIconSpinning = isSpinning;
            try
            {
                // WPF's FindResource throws when the key is absent; the catch below then logs and
                // keeps the previous icon. A resource that is not an ImageSource becomes null
                // through the "as" cast.
                IconImageSource = Application.Current.FindResource(icon_name) as ImageSource;
                OnPropertyChanged(nameof(IconImageSource)); 
            }
            catch (Exception ex)
            {
                Log.Debug("Status icon failed to load: {0}", ex.Message);
            }
        }
        public void SetMessage(string message)
        {
            Message = message;
        }
        public void SetTitle(string title)
        {
            Title = title;
        }
        public void ShowErrorIcon()
        {
            SetStatusIcon(ERROR_ICON_NAME, false);
        }
        public void SetReconnectButton()
        {
            // Cancel is Hidden here and keeps its layout space, whereas SetCancelButton collapses
            // Reconnect so that it takes no space.
            CancelVisibility = Visibility.Hidden;
            ReconnectVisibility = Visibility.Visible;
            ReconnectName = LocalizedStrings.RECONNECT;
        }
        public virtual void SetCancelButton()
        {
            ReconnectVisibility = Visibility.Collapsed;
            CancelVisibility = Visibility.Visible;
            CancelName = LocalizedStrings.CANCEL_BUTTON;
        }
        public void SetLoginLink()
        {
            // The new command calls the same ReturnToLoginPage as the one made in the constructor.
            // This property raises no change notification, so the visible effect of this method is
            // the link becoming visible.
            BackToLoginCommand = new RelayCommand(ReturnToLoginPage);
            BackToLoginVisibility = Visibility.Visible;
        }
        public void SetChangeRegistrationLink()
        {
            ChangeRegistrationCodeCommand = new RelayCommand(ReturnToRegistrationPage);
            ChangeRegistrationVisibility = Visibility.Visible;
        }
        /// <summary>
        /// BackToPinVisibility is left untouched here; only the reconnect and cancel buttons and
        /// the registration and login links are hidden.
        /// </summary>
        public void HideActionButtonsAndLinks()
        {
            ReconnectVisibility = Visibility.Hidden;
            CancelVisibility = Visibility.Hidden;
            ChangeRegistrationVisibility = Visibility.Hidden;
            BackToLoginVisibility = Visibility.Hidden;
        }
        public void HideActionButton()
        {
            ReconnectVisibility = Visibility.Hidden;
            CancelVisibility = Visibility.Hidden;
        }
        /// <summary>
        /// Cobranding data wins whenever it is non-null, even if it has no Windows logo. If both
        /// arguments are null, TopLogoPath keeps its current value.
        /// </summary>
        public void SetWsAssets(PlatformWsAssetsDto? assets, ClientBrandingDto? cobrandingDto)
        {
            if (cobrandingDto != null)
            {
                // This metric is emitted for every non-null cobranding DTO, including the case
                // that falls back to the bundled logo.
                Metric.Emit(WorkSpacesClient.Common.Services.Metrics.Operation.WsAssetsCobrandingLogo, MetricName.CustomizationCobrandedMetric);
                if (!string.IsNullOrEmpty(cobrandingDto.DeviceTypeWindows?.LogoUrl))
                {
                    TopLogoPath = cobrandingDto.DeviceTypeWindows?.LogoUrl;
                } 
                else
                {
                    TopLogoPath = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets"), DEFAULT_LOGO_NAME);
                }
            } 
            else 
            {
                if (assets != null) {
                    // The cobranded metric is conditional, but the branded URL is assigned either
                    // way, even when it is null.
                    if(assets.IsCoBranded) 
                    {
                        Metric.Emit(WorkSpacesClient.Common.Services.Metrics.Operation.WsAssetsCobrandingLogo, MetricName.CobrandedMetric);
                    }
                    TopLogoPath = assets.WorkSpaceBrandedUrlFullPath;
                } 
            }
         }
        public void StartProgressBar(string username, string registrationCode)
        {

            IsSpinnerVisible = Visibility.Hidden;
            IsProgressBarVisible = Visibility.Visible;
            // The username row appears only when both the username and its localized format string
            // are non-empty; the registration code row below follows the same rule.
            IsUsernameVisible = string.IsNullOrEmpty(username) || string.IsNullOrEmpty(LocalizedStrings.PROGRESS_BAR_USERNAME) ? Visibility.Hidden : Visibility.Visible;
            IsRegistrationCodeVisible = string.IsNullOrEmpty(registrationCode) || string.IsNullOrEmpty(LocalizedStrings.PROGRESS_BAR_REGISTRATIONCODE) ? Visibility.Hidden : Visibility.Visible;
            IsProgressBarTextVisible = GetIsProgressBarVisibile() ? Visibility.Visible : Visibility.Hidden;

            try
            {
                // A null username is shown as "N/A". A null registration code is passed as it is,
                // and string.Format renders a null argument as empty text.
                ProgressBarUsername = string.Format(LocalizedStrings.PROGRESS_BAR_USERNAME, username ?? "N/A");
                ProgressBarRegistrationCode = string.Format(LocalizedStrings.PROGRESS_BAR_REGISTRATIONCODE, registrationCode);
            }
            catch (Exception ex)
            {
                // string.Format throws on a null or malformed format string. The catch keeps the
                // progress bar and countdown going without the labels.
                Log.Warning("Unable to display username and/or registration code. {ex}", ex.Message);
            }

            // The countdown starts even when the labels above failed to format.
            StartCountDown();

        }
        /// <summary>
        /// Returns true when either the countdown message or the starting-soon message is empty.
        /// Timer_Tick writes ProgressBarTextBlock only when this returns false, that is, when both
        /// localized strings are present.
        /// </summary>
        private bool GetIsProgressBarVisibile()
        {
            return string.IsNullOrEmpty(LocalizedStrings.WORKSPACE_START_MESSAGE) || string.IsNullOrEmpty(LocalizedStrings.WORKSPACE_STARTING_SOON_MESSAGE);
        }
        private void StartCountDown()
        {
            _timer?.Stop();
            // DispatcherTimer binds to the dispatcher of the thread that creates it. When started
            // from the UI thread, Timer_Tick runs there and can set bound properties directly.
            _timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            _timer.Tick += Timer_Tick;
            _timer.Start();
        }
        /// <summary>
        /// The timer never stops itself. From 90, the first tick shows "01:29" with
        /// ProgressBarValue 1, and the ninetieth tick reaches 0 with value 90. Every tick after
        /// that goes to the dot-cycling branch.
        /// </summary>
        private void Timer_Tick(object? sender, EventArgs e)
        {
            if (_remainingTimeInSeconds > 0)
            {
                _remainingTimeInSeconds--;

                int minutes = _remainingTimeInSeconds / 60;
                int seconds = _remainingTimeInSeconds % 60;

                // D2 pads each part to two digits; 75 remaining seconds gives minutes 1 and
                // seconds 15, shown as "01:15".
                string countDownText = $"{minutes:D2}:{seconds:D2}";
                if (!GetIsProgressBarVisibile())
                {
                    ProgressBarTextBlock = string.Format(LocalizedStrings.WORKSPACE_START_MESSAGE, countDownText);
                }

                // The bar's value is the number of elapsed seconds, so it rises from 1 to 90 while
                // the count falls.
                ProgressBarValue = 90 - _remainingTimeInSeconds;
                // On the tick that reaches zero, the "00:00" text written just above is replaced
                // at once by the starting-soon message.
                if (_remainingTimeInSeconds <= 0 && !GetIsProgressBarVisibile())
                {
                    ProgressBarTextBlock = LocalizedStrings.WORKSPACE_STARTING_SOON_MESSAGE;


                }
            } else
            {
                if (!GetIsProgressBarVisibile())
                {
                    // dotIndex starts at 0, so the first suffix added is a single space, followed
                    // by one, two and three dots.
                    ProgressBarTextBlock = LocalizedStrings.WORKSPACE_STARTING_SOON_MESSAGE + dotStates[dotIndex];
                }
                // The index advances even when the text is not written, so it always stays within
                // the array bounds.
                dotIndex = (dotIndex + 1) % dotStates.Length;
            }
        }
    }
}
