/*
 * Drives the credits dialog through the ICreditViewer view that registers itself via SetView.
 * InitializeAsync and LoadCreditPage both forward to that view, so SetView must have run before
 * either is called. Initialization supplies proxy settings from the settings interactor and the
 * device's app-data folder. When the dialog window closes, the view is disposed, and OnDispose
 * removes that close handler.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.AboutWorkspaceUseCase.CreditViewerUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;
using WorkSpacesClient.Common.UseCases.SettingUseCase;
using WorkSpacesClient.Windows.Infrastructure.Dialog;

namespace WorkSpacesClient.Windows.UseCases.AboutWorkspacesUseCase.CreditsViewerUseCase;

public class CreditsViewerViewModel : DialogViewModelBase<ICreditViewerPresenterInput>,
    ICreditViewerPresenterOutput
{
    private ICreditViewer _view;
    private readonly IDevice _device;
    private readonly ISettingsInteractor _settingsInteractor;

    public override string DialogTitle => WorkSpacesClient.Common.Services.Localization.LocalizedStrings.CREDITS;

    public CreditsViewerViewModel(IDevice device,
        ISettingsInteractor settingsInteractor)
    {
        // A missing dependency fails at construction, throwing NullReferenceException with the
        // parameter name as its message.
        _device = device ?? throw new NullReferenceException(nameof(device));
        _settingsInteractor = settingsInteractor ?? throw new NullReferenceException(nameof(settingsInteractor));

        OnDialogWindowClosed += CreditsViewerViewModel_OnDialogWindowClosed;
    }

    public void SetView(ICreditViewer view)
    {
        _view = view;
    }

    public async Task InitializeAsync()
    {
        await _view.InitializeAsync(_settingsInteractor.GetProxySettings(),_device.AppDataFolder).ConfigureAwait(true);
    }

    public void LoadCreditPage(string creditUrl)
    {
        _view.LoadPage(creditUrl);
    }

    public override void OnDispose()
    {
        OnDialogWindowClosed -= CreditsViewerViewModel_OnDialogWindowClosed;
    }

    private void CreditsViewerViewModel_OnDialogWindowClosed(object sender, EventArgs e)
    {
        _view?.Dispose();
    }
}
