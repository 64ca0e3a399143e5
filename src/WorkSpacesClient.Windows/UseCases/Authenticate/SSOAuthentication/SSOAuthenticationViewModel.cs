/*
 * Drives the single sign-on page: it exposes the bindable text, logo, error and banner state, and
 * opens the sign-in URL in the default browser. When the presenter supplies the sign-in URL, the
 * view model takes its state value and starts an IPC handler on a pipe of that name. The handler
 * later hands the browser's result back to the presenter, and CleanAuthResources stops it. The
 * client-update banner and the main window height change together. The view registered through
 * SetView is used to bring the window forward and is disposed with the view model.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Web;
using WorkSpacesClient.Common.Helpers;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.Services.Metrics;
using WorkSpacesClient.Common.UseCases.Authenticate.SSOAuthentication;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.UI;

namespace WorkSpacesClient.Windows.UseCases.Authenticate.SSOAuthentication;
public class SSOAuthenticationViewModel : WindowsViewModelBase<ISSOAuthenticationPresenterInput>, ISSOAuthenticationPresenterOutput
{
    private readonly IDevice _device;
    private SSOAuthenticationView.ISSOAuthenticationView _view;
    private bool _ssoVisible;
    private bool _showErrorPage;
    private string _errorMessage;
    private string _legalBannerDescription;
    private string _topLogoPath;
    private SSOUrl _ssoInitiateUrl;
    private SSOAuthenticationIpcHandler _ssoAuthHandler;
    private string _primaryLabel;
    private string _secondaryLabel;
    private string _releaseNotesButtonText;
    private bool _hasAdjustedWindowHeight;
    private bool _isClientUpdateBannerVisible;
    private string _changeRegistrationCodeText;
    private string _signInButtonText;
    private string _signInDescriptionText;
    private string _signInWarningText;
    private const string DEFAULT_LOGO_NAME = "workspaces-branded-logo-desktop@1x.png";
    private const string WINDOWS_RELNOTES_LINK = "https://docs.vendor.example/client/userguide/windows-client.html#windows-release-notes";
    /// <summary>
    /// _device must be set before SetLocalizedStrings runs, because that method reads the product
    /// version for the banner label.
    /// </summary>
    public SSOAuthenticationViewModel(IDevice device)
    {
        _device = device;
        _isClientUpdateBannerVisible = false;
        _ssoVisible = false;
        _showErrorPage = false;
        _hasAdjustedWindowHeight = false;
        InitializeCommands();
        SetLocalizedStrings();
    }
    public bool SSOVisible
    {
        get => _ssoVisible;
        set => SetProperty(ref _ssoVisible, value);
    }
    public string LegalBannerDescription
    {
        get => _legalBannerDescription;
        set => SetProperty(ref _legalBannerDescription, value);
    }
    public string TopLogoPath
    {
        get => _topLogoPath;
        set => SetProperty(ref _topLogoPath, value);
    }
    public string ErrorMessage
    {
        get => _errorMessage;
        set => SetProperty(ref _errorMessage, value);
    }
    public bool ShowErrorPage
    {
        get => _showErrorPage;
        set => SetProperty(ref _showErrorPage, value);
    }
    public string ChangeRegistrationCodeText
    {
        get => _changeRegistrationCodeText;
        set => SetProperty(ref _changeRegistrationCodeText, value);
    }
    public string SignInButtonText
    {
        get => _signInButtonText;
        set => SetProperty(ref _signInButtonText, value);
    }
    public string SignInDescriptionText
    {
        get => _signInDescriptionText;
        set => SetProperty(ref _signInDescriptionText, value);
    }
    public string SignInWarningText
    {
        get => _signInWarningText;
        set => SetProperty(ref _signInWarningText, value);
    }
    public bool IsClientUpdateBannerVisible
    {
        get => _isClientUpdateBannerVisible;
        set => SetProperty(ref _isClientUpdateBannerVisible, value);
    }
    public string PrimaryLabel
    {
        get => _primaryLabel;
        set => SetProperty(ref _primaryLabel, value);
    }
    public string SecondaryLabel
    {
        get => _secondaryLabel;
        set => SetProperty(ref _secondaryLabel, value);
    }
    public string ReleaseNotesButtonText
    {
        get => _releaseNotesButtonText;
        set => SetProperty(ref _releaseNotesButtonText, value);
    }
    public ICommand RetryCommand { get; private set; }
    public ICommand SelectRegistrationCodeCommand { get; private set; }
    public ICommand SignInCommand { get; private set; }
    public ICommand DismissBannerCommand { get; private set; }

    /// <summary>
    /// Static and built anew on each read; with UseShellExecute the shell opens the release notes
    /// address in the default browser, and any failure is only logged.
    /// </summary>
    public static ICommand OpenReleaseNotesCommand => new RelayCommand(() =>
    {
        try
        {
            if (!OperatingSystem.IsWindows()) return;
            Process.Start(new ProcessStartInfo {
                FileName = WINDOWS_RELNOTES_LINK,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            Log.Error("Unable to open release notes link due to: {0}", ex.Message);
        }
    });
    /// <summary>
    /// The URL is stored first because StartAuthHandler reads it to derive the pipe name.
    /// </summary>
    public void SetSignInUrl(SSOUrl ssoInitiateUrl)
    {
        _ssoInitiateUrl = ssoInitiateUrl;
        StartAuthHandler();
    }
    public void AuthFailed(string errorMessage)
    {
        ShowErrorPage = true;
        ErrorMessage = errorMessage;
    }
    public void UncloakPage()
    {
        SSOVisible = true;
    }
    public void SetCobrandingAssets(PlatformWsAssetsDto platformWsAssets, ClientBrandingDto cobrandingDto, string assetsDirectoryUrl)
    {
        // A Windows-specific cobranding entry wins, using its logo URL or, when that is empty, the
        // bundled default logo in the app's Assets folder. Otherwise the platform branded path is
        // used, which is null when no assets are given, and a metric records a cobranded account
        // that lacks a Windows logo.
        if (cobrandingDto?.DeviceTypeWindows != null)
        {
            Metric.Emit(Operation.Cobranding, MetricName.CobrandLogoWindowsExists);
            TopLogoPath = !string.IsNullOrEmpty(cobrandingDto.DeviceTypeWindows.LogoUrl)
                ? cobrandingDto.DeviceTypeWindows.LogoUrl
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", DEFAULT_LOGO_NAME);
        }
        else
        {
            if (platformWsAssets?.IsCoBranded == true)
            {
                Metric.Emit(Operation.Cobranding, MetricName.CobrandLogoWindowsDoesNotExist);
            }
            TopLogoPath = platformWsAssets?.WorkSpaceBrandedUrlFullPath;
        }
    }

    public void ShowTimeOutError()
    {
        // Invoke runs the navigation on the UI dispatcher and waits for it to finish, so this
        // method can be called from a non-UI thread.
        Application.Current.Dispatcher.Invoke(() => Presenter?.NavigateToPageLoadedTimeOutErrorPage());
    }

    public void LanguageChanged(object sender, EventArgs args)
    {
        SetLocalizedStrings();
    }

    /// <summary>
    /// Stops the IPC server if one was started; a repeated call only logs.
    /// </summary>
    public void CleanAuthResources()
    {
        _ssoAuthHandler?.StopServer();
    }
    
    public void BringToFront()
    {
        _view?.BringToFront();
    }
    
    /// <summary>
    /// Banner visibility and the window height adjustment are kept in step here; see
    /// AdjustMainWindowHeight.
    /// </summary>
    public void SetClientUpdateBannerVisibility(bool isClientUpdateBannerVisible)
    {
        IsClientUpdateBannerVisible = isClientUpdateBannerVisible;
        AdjustMainWindowHeight(isClientUpdateBannerVisible);
    }

    private void InitializeCommands()
    {
        RetryCommand = new RelayCommand(Retry);
        SelectRegistrationCodeCommand = new RelayCommand(SelectRegistrationCode);
        SignInCommand = new RelayCommand(OnSignInClicked);
        DismissBannerCommand = new RelayCommand(() =>
        {
            SetClientUpdateBannerVisibility(false);
        });
    }

    /// <summary>
    /// Rerun on every language change, so each bound string is reloaded for the current language;
    /// the sign-in warning is cleared to empty each time.
    /// </summary>
    private void SetLocalizedStrings()
    {
        ChangeRegistrationCodeText = LocalizedStrings.CHANGE_REGISTRATION_CODE;
        SignInButtonText = LocalizedStrings.SSO_CONTINUE_SIGN_IN_BUTTON;
        SignInDescriptionText = LocalizedStrings.SSO_SIGN_IN_DESCRIPTION;
        SignInWarningText = String.Empty;
        PrimaryLabel = LocalizationHelper.GetUpdateBannerPrimaryLabel(_device.ProductVersion);
        SecondaryLabel = LocalizationHelper.GetUpdateBannerSecondaryLabel();
        ReleaseNotesButtonText = LocalizationHelper.GetUpdateBannerReleaseNotesButtonText();
    }

    private void SelectRegistrationCode()
    {
        Presenter.SelectRegistrationCode();
        // Shrinks the window back if the banner had grown it, without changing
        // IsClientUpdateBannerVisible.
        AdjustMainWindowHeight(false);
    }

    private void Retry()
    {
        Presenter?.Retry();
    }

    /// <summary>
    /// The method is async void, so every failure, including a missing state or a failed server
    /// start, is caught here and sent to the generic error page instead of escaping.
    /// </summary>
    private async void StartAuthHandler()
    {
        try
        {
            // Captures the calling thread's synchronization context, so sign-in results arriving
            // over IPC are posted back to it.
            _ssoAuthHandler = new SSOAuthenticationIpcHandler(Presenter, SynchronizationContext.Current);
            var authState = GetAuthState();
            if (string.IsNullOrEmpty(authState))
            {
                // An empty state cannot name the pipe, so it is turned into an exception to reach
                // the error navigation below.
                throw new NullReferenceException("SSO authState is null or empty");
            }
            // ConfigureAwait(true) resumes on the captured context after the server has started.
            await _ssoAuthHandler.StartServer(authState).ConfigureAwait(true);
        }
        catch
        {
            Presenter.NavigateToGenericErrorUserCase();
        }
    }

    private string GetAuthState()
    {
        if (!string.IsNullOrWhiteSpace(_ssoInitiateUrl?.State))
        {
            // State property has highest priority
            return _ssoInitiateUrl.State;
        }
        // Without a State, the value comes from the URL query: a query of ?state=abc&x=1 gives
        // abc, and a query without state gives null, which StartAuthHandler treats as an error.
        var uri = new Uri(_ssoInitiateUrl?.Url);
        return HttpUtility.ParseQueryString(uri.Query).Get("state");
    }

    private void OnSignInClicked()
    {
        OpenSignInWithDefaultBrowser();
    }

    private void OpenSignInWithDefaultBrowser()
    {
        Log.Info("Opening '" + _ssoInitiateUrl?.Url + "' with a Process.Start");
        // UseShellExecute hands the URL to the shell, which opens it in the default browser rather
        // than starting it as a program.
        Process.Start(new ProcessStartInfo { FileName = _ssoInitiateUrl?.Url, UseShellExecute = true });
    }

    private void AdjustMainWindowHeight(bool isBannerVisible)
    {
        try
        {
            var mainWindow = System.Windows.Application.Current?.MainWindow;
            if (mainWindow == null) return;
            // The flag makes the 60-unit change happen at most once in each direction: from 500,
            // showing the banner twice gives 560 and hiding it returns to 500, while hiding it
            // when the window never grew does nothing.
            if (isBannerVisible && !_hasAdjustedWindowHeight)
            {
                mainWindow.Height += 60;
                _hasAdjustedWindowHeight = true;
            }
            else if (!isBannerVisible && _hasAdjustedWindowHeight)
            {
                mainWindow.Height -= 60;
                _hasAdjustedWindowHeight = false;
            }
        }
        catch (Exception ex)
        {
            Log.Error("Unable to adjust window height due to: {0}", ex.Message);
        }
    }

    /// <summary>
    /// Called by the view when its data context changes; the stored view is used by BringToFront
    /// and disposed in OnDispose.
    /// </summary>
    public void SetView(SSOAuthenticationView.ISSOAuthenticationView view)
    {
        _view = view;
    }

    public override void OnDispose()
    {
        // Disposes the view and clears the reference before base cleanup, so a repeated dispose
        // does not touch the view again.
        if (_view != null)
        {
            _view.Dispose();
            _view = null;
        }
        base.OnDispose();
    }
}
