/*
 * Turns menu commands into screen changes and dialogs on Windows, emitting a metric before most
 * actions. Registration replaces the page through the navigation service, while settings,
 * self-service and information screens open through the dialog service, some marked modal.
 * Feedback and the user guide leave the app by opening a URL or mail link through the shell.
 * Quitting first asks the window manager, and when a session is still ending it defers shutdown to
 * a state-change handler; the end-pools-session dialog can chain into that same quit path through
 * its view model's terminate event.
 */
using System.Diagnostics;
using System.Windows;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.UseCases.AboutWorkspaceUseCase;
using WorkSpacesClient.Common.UseCases.AutoLogUploadUseCase;
using WorkSpacesClient.Common.UseCases.MenuUseCase;
using WorkSpacesClient.Common.UseCases.HardwareAccelerationUseCase;
using WorkSpacesClient.Common.UseCases.IdleDisconnectTimeout;
using WorkSpacesClient.Common.UseCases.ProxyUseCase;
using WorkSpacesClient.Common.UseCases.RegistrationUseCase;
using WorkSpacesClient.Common.UseCases.RegistrationUseCase.RegistrationManagementUseCase;
using WorkSpacesClient.Common.UseCases.StreamingSettingsUseCase;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.ChangeComputeTypeUseCase;
using WorkSpacesClient.Common.UseCases.ChangeLanguageUseCase;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.IncreaseVolumeSizeUseCase;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.RebootPresenter;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.RebuildPresenter;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.TerminateUseCase;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.WorkspaceInfoUseCase;
using WorkSpacesClient.Common.UseCases.HealthCheckUseCase;
using WorkSpacesClient.Common.UseCases.DesktopDeviceRedirectionUseCase;
using WorkSpacesClient.Common.UseCases.SendFeedbackUseCase;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Windows.UseCases.AboutWorkspacesUseCase;
using WorkSpacesClient.Windows.UseCases.AutoLogUploadUseCase;
using WorkSpacesClient.Windows.UseCases.ChangeLanguageUseCase;
using WorkSpacesClient.Windows.UseCases.DesktopDeviceRedirectionUseCase;
using WorkSpacesClient.Windows.UseCases.EndPoolsSessionUseCase;
using WorkSpacesClient.Windows.UseCases.HardwareAccelerationUseCase;
using WorkSpacesClient.Windows.UseCases.HealthCheckUseCase;
using WorkSpacesClient.Windows.UseCases.RegistrationManagementUseCase;
using WorkSpacesClient.Windows.UseCases.RegistrationUseCase;
using WorkSpacesClient.Windows.UseCases.StreamingSetttingsUseCase;
using WorkSpacesClient.Windows.UseCases.ProxyUseCase;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.ChangeComputeTypeUseCase;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.RebootUseCase;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.WorkspaceInfoUseCase;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.IncreaseVolumeSizeUseCase;
using WorkSpacesClient.Windows.UseCases.FileTransferUseCase;
using WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.RebuildUseCase;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Services.Metrics;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;
using WorkSpacesClient.Common.UseCases.FileTransferUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.WindowsCommon.Infrastructure;

namespace WorkSpacesClient.Windows.UseCases.MenuUseCase
{
    /// <summary>
    /// Keeps only injected services and no state between calls, so its methods can run in any
    /// order; QuitWorkspace and NavigateToEndPoolsSessionUseCase leave event handlers subscribed
    /// behind them.
    /// </summary>
    public class MenuRouter : IMenuRouter
    {
        private readonly INavigationService _navigationService;
        private readonly DialogService _dialogService;
        private readonly SendFeedbackInteractor _sendFeedback;
        private readonly IWindowManager _windowManager;
        private readonly ICobrandingInteractor _cobrandingInteractor;
        /// <summary>
        /// Admin-set branding read by SendFeedback; a null cache takes the same branch as having no
        /// cached branding, thanks to the null-conditional check there.
        /// </summary>
        private readonly ClientCustomizationCache _clientCustomizationCache;
        /// <summary>
        /// Watched by QuitWorkspace to learn when a session has finished, so a deferred shutdown
        /// can run.
        /// </summary>
        private readonly IStateManager _stateManager;

        public MenuRouter(INavigationService navigationService, DialogService dialogService, SendFeedbackInteractor sendFeedback, IWindowManager windowManager, IStateManager stateManager, ICobrandingInteractor cobrandingInteractor, ClientCustomizationCache clientCustomizationCache)
        {
            _navigationService = navigationService;
            _dialogService = dialogService;
            _sendFeedback = sendFeedback;
            _windowManager = windowManager;
            _stateManager = stateManager;
            _cobrandingInteractor = cobrandingInteractor;
            _clientCustomizationCache = clientCustomizationCache;
        }

        public void NavigateToRegisterUseCase()
        {
            // The metric is emitted before navigating, so the command is counted even if the
            // navigation call throws.
            Metric.Emit(Operation.CommandMenuRouter, MetricName.CmdMenuRouterRegister);
            _navigationService.NavigateTo<RegistrationViewModel, RegistrationPresenter, IRegistrationPresenterInput, IRegistrationPresenterOutput>();
        }

        public void NavigateToProxySettingsUseCase()
        {
            Metric.Emit(Operation.CommandMenuRouter, MetricName.CmdMenuRouterProxySettings);
            // Uses the dialog service, not the navigation service used for registration above.
            _dialogService.ShowDialog<ProxyViewModel, ProxyPresenter, IProxyPresenterInput, IProxyPresenterOutput>();
        }

        public void NavigateToHardwareAccelerationUseCase()
        {
            Metric.Emit(Operation.CommandMenuRouter, MetricName.CmdMenuRouterHwAcceletarion);
            _dialogService.ShowDialog<HardwareAccelerationViewModel, HardwareAccelerationPresenter, 
                IHardwareAccelerationPresenterInput, IHardwareAccelerationPresenterOutput>();
        }


        public void NavigateToChangeLanguageUseCase()
        {
            Metric.Emit(Operation.CommandMenuRouter, MetricName.CmdMenuRouterChangeLanguage);
            _dialogService.ShowDialog<ChangeLanguageViewModel, ChangeLanguagePresenter, 
                IChangeLanguagePresenterInput, IChangeLanguagePresenterOutput>();
        }

        /// <summary>
        /// Picks one destination in this order: the branding's Windows support email, opened as a
        /// mail launch string; else the branding's Windows support link; else, only when no
        /// branding is cached at all, the co-branding assets' support link. For example, branding
        /// with a blank email and a set link opens that link, while branding with both blank leaves
        /// supportLink empty, never consults co-branding, and falls through to the mail launch
        /// string built from that empty value.
        /// </summary>
        public void SendFeedback()
        {
            Metric.Emit(Operation.CommandMenuRouter, MetricName.MenuRouterFeedback);
            string supportLink = "";
            if (_clientCustomizationCache?.CachedBranding != null)
            {
                if (!string.IsNullOrWhiteSpace(_clientCustomizationCache.CachedBranding?.DeviceTypeWindows?.SupportEmail))
                {
                    supportLink = _clientCustomizationCache.CachedBranding.DeviceTypeWindows.SupportEmail;
                    WindowsDevice.ExecuteUrl(_sendFeedback.GetEmailLaunchString(supportLink));
                    return;
                }
                else if (!string.IsNullOrWhiteSpace(_clientCustomizationCache.CachedBranding?.DeviceTypeWindows?.SupportLink))
                {
                    supportLink = _clientCustomizationCache.CachedBranding.DeviceTypeWindows.SupportLink;
                }
            }
            else
            {
                // Reached only when the cache or its branding is null; a null result from
                // GetCachedAssets leaves supportLink null, which the blank check below treats like
                // an empty string.
                supportLink = _cobrandingInteractor.GetCachedAssets()?.SupportLinkUrl;
            }

            if (!string.IsNullOrWhiteSpace(supportLink))
            {
                WindowsDevice.ExecuteUrl(supportLink);
                return;
            }
            
            // Reached when no email was used and no usable link was found, so the value passed in
            // is empty or null here.
            WindowsDevice.ExecuteUrl(_sendFeedback.GetEmailLaunchString(supportLink));
        }

        public void OpenUserGuidePage()
        {
            Metric.Emit(Operation.CommandMenuRouter, MetricName.MenuRouterOpenUserGuide);
            const string userGuideLink = "https://docs.example/workspaces/userguide/clients.html";
            // UseShellExecute lets the shell open the URL with the default browser instead of
            // trying to start it as an executable.
            Process.Start(new ProcessStartInfo(userGuideLink)
            {
                UseShellExecute = true,
            });
        }

        public void ShowRegistrationManagementDialog()
        {
            Metric.Emit(Operation.CommandMenuRouter, MetricName.CmdMenuRouterRegistrationMgmt);

            // Named isModal, like the file-transfer dialog at the end.
            _dialogService.ShowDialog<RegistrationManagementViewModel, RegistrationManagementPresenter,
                IRegistrationManagementPersenterInput, IRegistrationManagementPresenterOutput>(isModal: true);
        }

        public void NavigateToSwitchRunningModeUseCase()
        {
            Metric.Emit(Operation.CommandMenuRouter, MetricName.CmdMenuRouterSwitchRunningMode);

            // Passes true as the first ShowDialog argument, which the registration-management and
            // file-transfer calls name isModal.
            _dialogService.ShowDialog<SwitchRunningModeViewModel, SwitchRunningModePresenter,
                ISwitchRunningModePresenterInput, ISwitchRunningModePresenterOutput>(true);
        }

        public void NavigateToIncreaseVolumeSizeUseCase()
        {
            Metric.Emit(Operation.CommandMenuRouter, MetricName.CmdMenuRouterIncreaseVolumeSize);

            _dialogService.ShowDialog<IncreaseVolumeSizeViewModel, IncreaseVolumeSizePresenter,
                IIncreaseVolumeSizePresenterInput, IIncreaseVolumeSizePresenterOutput>(true);
        }

        public void NavigateToDeviceRedirectionUseCase(ActionContext actionContext)
        {
            Metric.Emit(Operation.CommandMenuRouter, MetricName.CmdMenuRouterDeviceRedirection);

            _dialogService.ShowDialog<DevicePopupViewModel, DesktopDeviceRedirectionPresenter,
                IDesktopDeviceRedirectionPresenterInput, IDesktopDeviceRedirectionPresenterOutput>();
        }


        public void ShowAboutWorkspaceDialog()
        {
            Metric.Emit(Operation.CommandMenuRouter, MetricName.CmdMenuRouterAboutWorkspace);

            _dialogService.ShowDialog<AboutWorkspacesViewModel, AboutWorkspacePresenter,
                IAboutWorkspacePresenterInput, IAboutWorkspacePresenterOutput>();
        }

        public void ShowChangeComputeTypeDialog()
        {
            Metric.Emit(Operation.CommandMenuRouter, MetricName.CmdMenuRouterChangeComputeType);

            _dialogService.ShowDialog<ChangeComputeTypeViewModel, ChangeComputeTypePresenter,
                IChangeComputeTypePresenterInput, IChangeComputeTypePresenterOutput>(true);
        }

        /// <summary>
        /// Exit reports whether the app may close now; a null window manager yields null, which the
        /// ?? true treats as permission, so shutdown happens at once. When Exit returns false
        /// nothing closes yet; a StateChanged handler is added instead and shuts the app down only
        /// once a session has finished.
        /// </summary>
        public void QuitWorkspace()
        {
            var shouldQuitApp = _windowManager?.Exit();
            if (shouldQuitApp ?? true)
            {
                Common.Infrastructure.Diagnostics.Log.Debug("Safe to exit app");
                Application.Current.Shutdown();
                return;
            }

            Common.Infrastructure.Diagnostics.Log.Debug("Not safe to exist app now. App will exit later");
            _stateManager.StateChanged += (_, args) =>
            {
                // Both checks matter: UpdatingState names which state changed and CurrentStates
                // tells whether it is now set, so an update that clears SessionFinished does not
                // shut the app down.
                if (args.UpdatingState == WorkspaceAppState.SessionFinished && args.CurrentStates[WorkspaceAppState.SessionFinished])
                {
                    // Shutdown is posted to the main thread because WPF's Application must be shut
                    // down from its dispatcher thread, and this handler runs on whichever thread
                    // raised the state event.
                    _windowManager.ExecuteOnMainThread(() =>
                    {
                        Common.Infrastructure.Diagnostics.Log.Debug("Exiting app");
                        Application.Current.Shutdown();
                    });
                }
            };
        }

        public void NavigateToHealthCheckUseCase()
        {
            Metric.Emit(Operation.CommandMenuRouter, MetricName.CmdMenuRouterHealthCheck);

            // Opens without a modal flag, as the about, device-redirection, workspace-info and
            // log-upload dialogs do.
            _dialogService.ShowDialog<HealthCheckViewModel, HealthCheckPresenter,
                IHealthCheckPresenterInput, IHealthCheckPresenterOutput>();
        }

        public void NavigateToRebootUseCase()
        {
            Metric.Emit(Operation.CommandMenuRouter, MetricName.CmdMenuRouterReboot);

            // Reboot, like rebuild below, is opened with the same true first argument as the other
            // self-service dialogs.
            _dialogService.ShowDialog<RebootViewModel, RebootPresenter,
                IRebootPresenterInput, IRebootPresenterOutput>(true);
        }

        public void NavigateToRebuildUseCase()
        {
            Metric.Emit(Operation.CommandMenuRouter, MetricName.CmdMenuRouterRebuild);

            _dialogService.ShowDialog<RebuildViewModel, RebuildPresenter,
                IRebuildPresenterInput, IRebuildPresenterOutput>(true);
        }

        public void NavigateToEndPoolsSessionUseCase(bool shouldQuitApplication)
        {
            Metric.Emit(Operation.CommandMenuRouter, MetricName.CmdMenuRouterPoolsSession);

            // The setup callback subscribes to the view model's SessionTerminate event. The app
            // quits only when the caller asked for it and the dialog reports termination; for
            // example, shouldQuitApplication true with isTerminated false leaves the app running.
            _dialogService.ShowDialog<EndPoolsSessionViewModel, TerminateUseCase,
                ITerminateUseCaseInput, ITerminateUseCaseOutput>(true, (vm, p) =>
            {
                vm.SessionTerminate += (isTerminated) =>
                {
                    // The non-short-circuit & evaluates both flags and gives the same result as &&
                    // for these plain booleans.
                    if (shouldQuitApplication & isTerminated)
                    {
                        // Goes through QuitWorkspace, so the same deferred-exit rule applies if a
                        // session is still ending.
                        QuitWorkspace();
                    }
                };
            });
        }

        public void NavigateToWorkspaceInfoUseCase()
        {
            Metric.Emit(Operation.CommandMenuRouter, MetricName.CmdMenuRouterWorkspaceInfo);

            _dialogService.ShowDialog<WorkspaceInfoViewModel, WorkspaceInfoPresenter,
                IWorkspaceInfoPresenterInput, IWorkspaceInfoPresenterOutput>();
        }

        public void NavigateToStreamingSettingsUseCase()
        {
            Metric.Emit(Operation.CommandMenuRouter, MetricName.CmdMenuRouterHwSetting);
            _dialogService.ShowDialog<StreamingSettingsViewModel, StreamingSettingsPresenter,
                IStreamingSettingsPresenterInput, IStreamingSettingsPresenterOutput>(true);
        }

        public void NavigateToAutoLogUploadUseCase()
        {
            Metric.Emit(Operation.CommandMenuRouter, MetricName.CmdMenuRouterAutoLogUpload);
            _dialogService.ShowDialog<AutoLogUploadViewModel, AutoLogUploadPresenter,
                IAutoLogUploadPresenterInput, IAutoLogUploadPresenterOutput>();
        }

        public void NavigateToKeySettingsUseCase()
        {
        }

        public void FileTransferPage()
        {
            Metric.Emit(Operation.CommandMenuRouter, MetricName.CmdMenuRouterFileTransfer);
            // Shown with isModal true, like the registration-management dialog.
            _dialogService.ShowDialog<FileTransferViewModel, FileTransferPresenter,
                IFileTransferPresenterInput, IFileTransferPresenterOutput>(isModal: true);
        }
    }
}
