/*
 * Backs the about dialog. A presenter pushes content through SetData, which fills bindable
 * properties whose setters raise change notifications through SetProperty. Commands carry user
 * actions out of the dialog. A link click hands its URL to the device shell, the credits link goes
 * through the router to open a second dialog, and close ends this dialog. The terms and credits
 * visibilities depend on the current session's region, which is read from the session manager on
 * every get.
 */
using System.Windows;
using System.Windows.Input;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.AboutWorkspaceUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.Windows.UI;
using WorkSpacesClient.WindowsCommon.Infrastructure;

namespace WorkSpacesClient.Windows.UseCases.AboutWorkspacesUseCase;

internal class AboutWorkspacesViewModel : DialogViewModelBase<IAboutWorkspacePresenterInput>,
    IAboutWorkspacePresenterOutput
{
    #region Private variables
    
    private string _versionNumber;
    private string _ownerText;
    private string _clientDownloadUrl;
    private string _clientDownloadUrlTitle;
    private string _termsAndConditionUrl;
    private string _termsAndConditionUrlTitle;
    private string _chromiumCreditUrlTitle;
    
    private readonly AboutWorkSpacesRouter _router;
    private readonly ISessionManager _sessionManager;
    #endregion

    #region Properties

    public override string DialogTitle => LocalizedStrings.ABOUT_WORKSPACE_DIALOG_TITLE;

    public string VerionNumber
    {
        get => _versionNumber;
        set => SetProperty(ref _versionNumber, value);
    }

    public string OwnerText
    {
        get => _ownerText;
        set => SetProperty(ref _ownerText, value);
    }

    public string ClientDownloadUrl
    {
        get => _clientDownloadUrl;
        set => SetProperty(ref _clientDownloadUrl, value);
    }

    public string ClientDownloadUrlTitle
    {
        get => _clientDownloadUrlTitle;
        set => SetProperty(ref _clientDownloadUrlTitle, value);
    }

    public string TermsAndConditionUrl
    {
        get => _termsAndConditionUrl;
        set => SetProperty(ref _termsAndConditionUrl, value);
    }

    public string TermsAndConditionUrlTitle
    {
        get => _termsAndConditionUrlTitle;
        set => SetProperty(ref _termsAndConditionUrlTitle, value);
    }

    /// <summary>
    /// Collapsed when IsAirGapped accepts the current session's region name. With no current
    /// session, the null-conditional chain passes null instead. Nothing in this class raises a
    /// change notification for this value, so a binding sees it as read at evaluation time.
    /// </summary>
    public Visibility TermsAndConditionsVisibility 
        => Region.IsAirGapped(_sessionManager.CurrentSession?.RegistrationCode.Region.Name) 
            ? Visibility.Collapsed 
            : Visibility.Visible;

    public string ChromiumCreditUrlTitle
    {
        get => _chromiumCreditUrlTitle;
        set => SetProperty(ref _chromiumCreditUrlTitle, value);
    }

    /// <summary>
    /// Uses the same region rule as the terms link, so the terms and credits entries hide or show
    /// together.
    /// </summary>
    public Visibility ChromiumCreditVisibility
        => Region.IsAirGapped(_sessionManager.CurrentSession?.RegistrationCode.Region.Name)
            ? Visibility.Collapsed
            : Visibility.Visible;

    public ICommand LinkClickedCommand { get; }

    public ICommand CloseCommand { get; }

    public ICommand ChromiumCreditLinkClickedCommand { get; }

    #endregion
    
    public AboutWorkspacesViewModel(AboutWorkSpacesRouter router, ISessionManager manager)
    {
        CloseCommand = new RelayCommand(CloseAction);
        // The link command takes its URL as the command parameter, so one command can serve every
        // link bound to it.
        LinkClickedCommand = new RelayCommand<string>(OnLinkClicked);
        ChromiumCreditLinkClickedCommand = new RelayCommand(OnChromiumCreditLinkClicked);
        _router = router;
        _sessionManager = manager;
    }

    public void OnChromiumCreditLinkClicked()
    {
        _router.NavigateToCreditViewerUseCase();
    }

    public void OnLinkClicked(string url)
    {
        WindowsDevice.ExecuteUrl(url);
    }

    public void CloseAction()
    {
        CloseDialog();
    }

    /// <summary>
    /// Runs with the presenter's content. Each assignment goes through a property setter, so bound
    /// text refreshes. The credits title is not part of the DTO and comes from the localized
    /// strings instead.
    /// </summary>
    public void SetData(AboutWorkspaceContentDto dto)
    {
        VerionNumber = dto.VersionNumber;
        OwnerText = dto.Owner;
        ClientDownloadUrl = dto.DownLoadLink;
        ClientDownloadUrlTitle = dto.DownLoadLinkTitle;
        TermsAndConditionUrl = dto.TermsAndConditionLink;
        TermsAndConditionUrlTitle = dto.TermsAndConditionTitle;
        ChromiumCreditUrlTitle = LocalizedStrings.CHROMIUM_CREDITS;
    }
}
