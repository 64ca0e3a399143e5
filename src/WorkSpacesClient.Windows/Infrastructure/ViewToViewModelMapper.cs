/*
 * Holds the fixed table from each view-model type to the view type that shows it, which
 * NavigationService consults to decide what control to create for a screen. The table is filled
 * once in the constructor and nothing in the class changes it afterwards. Several view models
 * share one view class, and each navigation creates a fresh view instance whose DataContext tells
 * them apart. ViewsWithoutClose is a separate set keyed by view-model type, not by view type.
 */
using System;
using System.Collections.Generic;
using WorkSpacesClient.Windows.UseCases.AboutWorkspacesUseCase;
using WorkSpacesClient.Windows.UseCases.AboutWorkspacesUseCase.CreditsViewerUseCase;
using WorkSpacesClient.Windows.UseCases.Authenticate.DeviceAuthentication;
using WorkSpacesClient.Windows.UseCases.Authenticate.Reauthenticate;
using WorkSpacesClient.Windows.UseCases.Authenticate.Reconnect;
using WorkSpacesClient.Windows.UseCases.Authenticate.SSOAuthentication;
using WorkSpacesClient.Windows.UseCases.Authenticate.WarpDriveAuthentication;
using WorkSpacesClient.Windows.UseCases.AutoLogUploadUseCase;
using WorkSpacesClient.Windows.UseCases.BaseTransitionPageUseCase;
using WorkSpacesClient.Windows.UseCases.BaseWorkspaceStatusUseCase;
using WorkSpacesClient.Windows.UseCases.BeginAuthenticatorUseCase;
using WorkSpacesClient.Windows.UseCases.BeginPreSessionUseCase;
using WorkSpacesClient.Windows.UseCases.ChangeLanguageUseCase;
using WorkSpacesClient.Windows.UseCases.DesktopDeviceRedirectionUseCase;
using WorkSpacesClient.Windows.UseCases.DisplayWorkspaceStatusUseCase;
using WorkSpacesClient.Windows.UseCases.EndPoolsSessionUseCase;
using WorkSpacesClient.Windows.UseCases.ErrorDialogUseCase;
using WorkSpacesClient.Windows.UseCases.ErrorUseCase;
using WorkSpacesClient.Windows.UseCases.FileTransferUseCase;
using WorkSpacesClient.Windows.UseCases.HardwareAccelerationUseCase;
using WorkSpacesClient.Windows.UseCases.HealthCheckUseCase;
using WorkSpacesClient.Windows.UseCases.HighlanderHomerunUseCase;
using WorkSpacesClient.Windows.UseCases.IdleDisconnectTimeout;
using WorkSpacesClient.Windows.UseCases.PcoipSessionProvisionUseCase;
using WorkSpacesClient.Windows.UseCases.PrepareWorkspaceUseCase;
using WorkSpacesClient.Windows.UseCases.ProxyUseCase;
using WorkSpacesClient.Windows.UseCases.RegistrationManagementUseCase;
using WorkSpacesClient.Windows.UseCases.RegistrationUseCase;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.ChangeComputeTypeUseCase;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.IncreaseVolumeSizeUseCase;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.RebootUseCase;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.RebuildUseCase;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.WorkspaceInfoUseCase;
using WorkSpacesClient.Windows.UseCases.SessionEndedUseCase;
using WorkSpacesClient.Windows.UseCases.SmartCardPinUseCase;
using WorkSpacesClient.Windows.UseCases.StreamingSetttingsUseCase;

namespace WorkSpacesClient.Windows.Infrastructure;

public class ViewToViewModelMapper
{
    /// <summary>
    /// The key is a view-model type and the value is the view type to instantiate. Keys match
    /// exactly, so a subclass of a mapped view model has no entry of its own.
    /// </summary>
    private readonly Dictionary<Type, Type> _mappings;

    /// <summary>Dialogs whose window shows no close button: they end through their own buttons.</summary>
    public ICollection<Type> ViewsWithoutClose { get; } = new HashSet<Type> { typeof(IdleDisconnectTimeoutViewModel) };

    public ViewToViewModelMapper()
    {
        // Created before population because PopulateViewToViewModelMapper adds straight into it.
        _mappings = new Dictionary<Type, Type>();
        PopulateViewToViewModelMapper();
    }

    private void PopulateViewToViewModelMapper()
    {
        // Dictionary.Add throws ArgumentException on a duplicate key, so listing a view model
        // twice makes construction fail. Each value must be creatable with
        // Activator.CreateInstance and derive from UserControl, because NavigationService casts
        // it.
        _mappings.Add(typeof(RegistrationViewModel),            typeof(RegistrationView));
        // BaseTransitionPage serves four view models: BeginPreSession, Reconnect, Reauthenticate
        // and DeviceAuthentication.
        _mappings.Add(typeof(BeginPreSessionViewModel),         typeof(BaseTransitionPage));
        _mappings.Add(typeof(BeginAuthenticatorViewModel),      typeof(BeginAuthenticatorView));
        _mappings.Add(typeof(SSOAuthenticationViewModel),       typeof(SSOAuthenticationView));
        _mappings.Add(typeof(ReconnectViewModel),               typeof(BaseTransitionPage));
        // BaseWorkspaceStatusView serves five view models: PrepareWorkspace, Error, SessionEnded,
        // DisplayWorkspaceStatus and SessionProvision. The view class has to work with each of
        // them as its DataContext.
        _mappings.Add(typeof(PrepareWorkspaceViewModel),        typeof(BaseWorkspaceStatusView));
        _mappings.Add(typeof(ErrorViewModel),                   typeof(BaseWorkspaceStatusView));
        _mappings.Add(typeof(SessionEndedViewModel),            typeof(BaseWorkspaceStatusView));
        _mappings.Add(typeof(HomerunViewModel),                 typeof(HomerunView));
        _mappings.Add(typeof(ReauthenticateViewModel),          typeof(BaseTransitionPage));
        _mappings.Add(typeof(DeviceAuthenticationViewModel),    typeof(BaseTransitionPage));
        _mappings.Add(typeof(ProxyViewModel),                   typeof(ProxyView));
        _mappings.Add(typeof(HardwareAccelerationViewModel),    typeof(HardwareAccelerationView));
        _mappings.Add(typeof(ChangeLanguageViewModel),          typeof(ChangeLanguageView));
        _mappings.Add(typeof(RegistrationManagementViewModel),  typeof(RegistrationManagementView));
        _mappings.Add(typeof(ChangeComputeTypeViewModel),       typeof(ChangeComputeTypeView));
        _mappings.Add(typeof(SwitchRunningModeViewModel),       typeof(SwitchRunningModeView));
        _mappings.Add(typeof(IncreaseVolumeSizeViewModel),      typeof(IncreaseVolumeSizeView));
        _mappings.Add(typeof(AboutWorkspacesViewModel),         typeof(AboutWorkspacesView));
        _mappings.Add(typeof(DevicePopupViewModel),             typeof(DevicePopupView));
        _mappings.Add(typeof(DisplayWorkspaceStatusViewModel),  typeof(BaseWorkspaceStatusView));
        _mappings.Add(typeof(SessionProvisionViewModel),        typeof(BaseWorkspaceStatusView));
        // HealthCheckViewModel maps to HealthCheckPopupItem. When navigated to, it becomes the
        // main window's content like any other entry.
        _mappings.Add(typeof(HealthCheckViewModel),             typeof(HealthCheckPopupItem));
        _mappings.Add(typeof(RebootViewModel),                  typeof(RebootView));
        _mappings.Add(typeof(RebuildViewModel),                 typeof(RebuildView));
        _mappings.Add(typeof(EndPoolsSessionViewModel),         typeof(EndPoolsSessionView));
        _mappings.Add(typeof(WorkspaceInfoViewModel),           typeof(WorkspaceInfoView));
        // This view model has its own transition view rather than the shared BaseTransitionPage.
        _mappings.Add(typeof(SwitchRunningModeTransitionViewModel), typeof(SwitchRunningModeTransitionView));
        _mappings.Add(typeof(ConfirmationPageViewModel),        typeof(ConfirmationPageView));
        _mappings.Add(typeof(StreamingSettingsViewModel),       typeof(StreamingSettingsView));
        _mappings.Add(typeof(WarpDriveAuthenticationWebViewModel), typeof(WarpDriveAuthenticationWebView));
        _mappings.Add(typeof(SmartCardPinViewModel),            typeof(SmartCardPinView));
        // CreditsViewer, like IdleDisconnectTimeout and HealthCheckPopupItem, lacks the View
        // suffix; only the type matters for lookup.
        _mappings.Add(typeof(CreditsViewerViewModel),           typeof(CreditsViewer));
        _mappings.Add(typeof(ErrorDialogViewModel),             typeof(ErrorDialogView));
        _mappings.Add(typeof(TeamsFullscreenErrorDialogViewModel)
                    , typeof(TeamsFullscreenErrorDialogView));
        _mappings.Add(typeof(AutoLogUploadViewModel),           typeof(AutoLogUploadView));
        _mappings.Add(typeof(FileTransferViewModel),            typeof(FileTransferView));
        // IdleDisconnectTimeoutViewModel is the one entry also placed in ViewsWithoutClose at
        // construction.
        _mappings.Add(typeof(IdleDisconnectTimeoutViewModel),   typeof(IdleDisconnectTimeout));
    }

    /// <summary>
    /// Looks up by exact view-model type; for example, typeof(ReconnectViewModel) returns
    /// typeof(BaseTransitionPage). An unmapped type throws KeyNotFoundException instead of
    /// returning null.
    /// </summary>
    public Type GetPageTypeForViewModel(Type viewModelType)
    {
        if (!_mappings.ContainsKey(viewModelType))
        {
            throw new KeyNotFoundException($"No map for ${viewModelType} was found on navigation mappings");
        }

        return _mappings[viewModelType];
    }
}
