/*
 * Loads the stored proxy settings into the view when the use case begins. On submit, it trims and
 * checks a custom address and port, then saves through the settings interactor. A failed check
 * saves nothing and names the bad members in a ValidationResult for the view. A successful save
 * closes the window.
 */
using System.ComponentModel.DataAnnotations;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;
using WorkSpacesClient.Common.UseCases.SettingUseCase;

namespace WorkSpacesClient.Common.UseCases.ProxyUseCase
{
    /// <summary>Shows the saved proxy settings, validates and saves the ones the user enters.</summary>
    public class ProxyPresenter : PresenterBase<IProxyPresenterOutput>, IProxyPresenterInput
    {
        private readonly ISettingsInteractor _settingsInteractor;

        public ProxyPresenter(ISettingsInteractor settingsInteractor)
        {
            _settingsInteractor = settingsInteractor;
        }

        public override Task BeginUseCase()
        {
            Output?.SetData(_settingsInteractor.GetProxySettings());
            return Task.CompletedTask;
        }

        public void SetData(ProxySettings proxySettings)
        {
            var invalidMembers = new List<string>();
            // Only a custom proxy has its address and port checked; every other type is saved as
            // given.
            if (proxySettings.ProxyType == ProxyType.Custom)
            {
                proxySettings.ProxyAddress = proxySettings.ProxyAddress?.Trim();
                proxySettings.ProxyPort = proxySettings.ProxyPort?.Trim();
                if (!IsValidAddress(proxySettings.ProxyAddress))
                {
                    invalidMembers.Add(nameof(ProxySettings.ProxyAddress));
                }
                // The port must parse as an integer from 1 to 65535: "8080" passes, while "0",
                // "70000" or "abc" fail.
                if (!int.TryParse(proxySettings.ProxyPort, out var port) || port < 1 || port > 65535)
                {
                    invalidMembers.Add(nameof(ProxySettings.ProxyPort));
                }
            }

            if (invalidMembers.Count > 0)
            {
                Log.Info("Proxy settings not saved, invalid: {0}", string.Join(", ", invalidMembers));
                Output?.ShowValidationErrors(new ValidationResult("Invalid proxy settings", invalidMembers));
                return;
            }

            _settingsInteractor.SaveProxySettings(proxySettings);
            Log.Info("Proxy settings saved: {0}", proxySettings.ProxyType);
            Output?.CloseWindow();
        }

        private static bool IsValidAddress(string address)
        {
            return !string.IsNullOrEmpty(address) && !address.Contains("://") &&
                   (Uri.CheckHostName(address) != UriHostNameType.Unknown);
        }
    }
}
