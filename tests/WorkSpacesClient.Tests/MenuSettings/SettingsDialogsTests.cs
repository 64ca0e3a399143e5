/*
 * Drives each settings dialog presenter against a temporary device. Begin attaches an Output and
 * runs the presenter's load, and a setter then saves. A second presenter, built over a fresh
 * interactor on the same device, reads the value back, so every round trip passes through the
 * stored files. The language test changes the process-wide localization manager and restores the
 * default locale in a finally block.
 */
using System.ComponentModel.DataAnnotations;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Localization;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.AboutWorkspaceUseCase;
using WorkSpacesClient.Common.UseCases.AutoLogUploadUseCase;
using WorkSpacesClient.Common.UseCases.ChangeLanguageUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;
using WorkSpacesClient.Common.UseCases.HardwareAccelerationUseCase;
using WorkSpacesClient.Common.UseCases.ProxyUseCase;
using WorkSpacesClient.Common.UseCases.SendFeedbackUseCase;
using WorkSpacesClient.Common.UseCases.StreamingSettingsUseCase;
using WorkSpacesClient.Windows.UseCases.ProxyUseCase;
using Xunit;

namespace WorkSpacesClient.Tests.MenuSettings
{
    /// <summary>
    /// xUnit runs tests that share this collection name one at a time, so no other test reads
    /// localized strings while the language test has switched them.
    /// </summary>
    [Collection("LocalizedStrings")]
    public class SettingsDialogsTests
    {
        /// <summary>
        /// One sink serves all six presenter interfaces. Its fields keep only the latest value
        /// pushed, and several presenters write Enabled and HelpUrl, so each test reads them
        /// straight after the call that set them.
        /// </summary>
        public sealed class Output : IProxyPresenterOutput, IHardwareAccelerationPresenterOutput, IAutoLogUploadPresenterOutput,
            IStreamingSettingsPresenterOutput, IChangeLanguagePresenterOutput, IAboutWorkspacePresenterOutput
        {
            public ProxySettings Proxy;
            public ValidationResult Validation;
            /// <summary>
            /// Counts CloseWindow calls, so a test can tell how many saves were accepted; a refused
            /// save leaves it unchanged.
            /// </summary>
            public int Closed;
            public bool? Enabled;
            public string HelpUrl, DeviceId, Locale;
            public List<Language> Languages;
            public AboutWorkspaceContentDto About;

            public void SetData(ProxySettings proxySettings) => Proxy = proxySettings;
            public void ShowValidationErrors(ValidationResult result) => Validation = result;
            public void CloseWindow() => Closed++;
            public void SetData(bool isHwAccEnabled, string hwAccHelpUrl) => (Enabled, HelpUrl) = (isHwAccEnabled, hwAccHelpUrl);
            public void SetAutoLogUploadProperties(bool enabled, string helpUrl, string deviceId) => (Enabled, HelpUrl, DeviceId) = (enabled, helpUrl, deviceId);
            public void SetData(bool isHighDpiStreamingMode) => Enabled = isHighDpiStreamingMode;
            public void Populate(string currentLocale, IEnumerable<Language> languages) => (Locale, Languages) = (currentLocale, languages.ToList());
            public void SetData(AboutWorkspaceContentDto dto) => About = dto;
        }

        /// <summary>
        /// dynamic binds SetInput and BeginUseCase against the presenter's concrete type at run
        /// time, so one helper serves presenters with different output interfaces. Wait blocks
        /// until loading ends, so the Output fields are filled when Begin returns.
        /// </summary>
        private static T Begin<T>(T presenter, Output output) where T : PresenterBase
        {
            dynamic p = presenter;
            p.SetInput(output);
            p.BeginUseCase().Wait();
            return presenter;
        }

        [Fact]
        public void ProxyIsLoadedValidatedSavedAndReadBack()
        {
            using var device = new TestDevice();
            var output = new Output();
            var presenter = Begin(new ProxyPresenter(Settings.For(device)), output);
            Assert.Equal(ProxyType.System, output.Proxy.ProxyType);

            // A blank address and port 70000, above the highest TCP port 65535, are each reported,
            // in member order. With a valid address, port 80a is still refused, and neither
            // attempt closes the dialog.
            presenter.SetData(new ProxySettings { ProxyType = ProxyType.Custom, ProxyAddress = " ", ProxyPort = "70000" });
            Assert.Equal(new[] { "ProxyAddress", "ProxyPort" }, output.Validation.MemberNames);
            presenter.SetData(new ProxySettings { ProxyType = ProxyType.Custom, ProxyAddress = "proxy.corp.example", ProxyPort = "80a" });
            Assert.Equal(new[] { "ProxyPort" }, output.Validation.MemberNames);
            Assert.Equal(0, output.Closed);

            presenter.SetData(new ProxySettings { ProxyType = ProxyType.Custom, ProxyAddress = "127.0.0.5", ProxyPort = "3128", UseProxyForWSPTCP = true });
            Assert.Equal(1, output.Closed);

            var reopened = new Output();
            Begin(new ProxyPresenter(Settings.For(device)), reopened);
            Assert.Equal((ProxyType.Custom, "127.0.0.5", "3128", true),
                (reopened.Proxy.ProxyType, reopened.Proxy.ProxyAddress, reopened.Proxy.ProxyPort, reopened.Proxy.UseProxyForWSPTCP));
            // Read straight from the interactor, the same saved choice comes back as FixedProxy
            // rather than the Custom the dialog shows.
            Assert.Equal(ProxyType.FixedProxy, Settings.For(device).GetProxySettings().ProxyType);

            // The dialog's view model is one instance: a refused save is not shown again when the dialog reopens.
            var viewModel = new ProxyViewModel();
            var dialog = new ProxyPresenter(Settings.For(device));
            dialog.SetInput(viewModel);
            dialog.SetData(new ProxySettings { ProxyType = ProxyType.Custom, ProxyAddress = " ", ProxyPort = "3128" });
            // The view model's indexer gives the error text for a property name, here Error for
            // the blank address.
            Assert.Equal("Error", viewModel[nameof(ProxyViewModel.ProxyAddress)]);
            dialog.BeginUseCase().Wait();
            Assert.Equal(("127.0.0.5", ""), (viewModel.ProxyAddress, viewModel[nameof(ProxyViewModel.ProxyAddress)]));
        }

        [Fact]
        public void NoProxyNeedsNoAddress()
        {
            using var device = new TestDevice();
            var output = new Output();
            var presenter = Begin(new ProxyPresenter(Settings.For(device)), output);
            presenter.SetData(new ProxySettings { ProxyType = ProxyType.None, ProxyAddress = "", ProxyPort = "" });
            // With ProxyType.None the empty address and port raise no validation errors, so
            // ShowValidationErrors is never called and the dialog closes after saving.
            Assert.Null(output.Validation);
            Assert.Equal(1, output.Closed);
            Assert.Equal(ProxyType.None, Settings.For(device).GetProxySettings().ProxyType);
        }

        [Fact]
        public void HardwareAccelerationLogUploadAndStreamingSettingsAreSavedAndReadBack()
        {
            using var device = new TestDevice();
            var first = new Output();
            // Enabled is still the loaded default, true, after SetData(false), so saving does not
            // push a value back to the output.
            Begin(new HardwareAccelerationPresenter(Settings.For(device)), first).SetData(false);
            Assert.True(first.Enabled);
            Assert.Equal(HardwareAccelerationPresenter.HelpUrl, first.HelpUrl);
            // The log upload load overwrites Enabled with its default, off, and supplies the test
            // device's id before true is saved.
            Begin(new AutoLogUploadPresenter(Settings.For(device), device), first).SetAutoLogUpload(true);
            Assert.Equal((false, "TEST-DEVICE-UUID"), (first.Enabled.Value, first.DeviceId));
            Begin(new StreamingSettingsPresenter(Settings.For(device)), first).SetData(true);
            Assert.False(first.Enabled);

            var again = new Output();
            // Fresh presenters and interactors read back false, true and true, the three values
            // saved above.
            Begin(new HardwareAccelerationPresenter(Settings.For(device)), again);
            Assert.False(again.Enabled);
            Begin(new AutoLogUploadPresenter(Settings.For(device), device), again);
            Assert.True(again.Enabled);
            Begin(new StreamingSettingsPresenter(Settings.For(device)), again);
            Assert.True(again.Enabled);
        }

        [Fact]
        public void ChangingLanguageSwitchesTheStringsSavesTheChoiceAndCloses()
        {
            using var device = new TestDevice();
            var manager = LocalizedStrings.LocalizationManager;
            var changes = new List<string>();
            // The manager is shared across the process, so its property names are collected here
            // to see whether the switch refreshed the strings read through it.
            manager.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            try
            {
                var output = new Output();
                var presenter = Begin(new ChangeLanguagePresenter(Settings.For(device)), output);
                Assert.Equal("en-US", output.Locale);
                Assert.Equal(new[] { "en-US", "fr-FR" }, output.Languages.Select(l => l.Locale));

                // An unknown locale still closes the dialog, but it leaves the manager on en-US
                // and saves no locale.
                presenter.SetNewLocale("xx-XX");
                Assert.Equal((1, "en-US", null), (output.Closed, manager.CurrentLocale, Settings.For(device).Locale));

                presenter.SetNewLocale("fr-FR");
                Assert.Equal(2, output.Closed);
                // Item[] is the name raised for a change of the manager's indexer, so strings read
                // through it are refreshed.
                Assert.Contains("Item[]", changes);
                Assert.Equal("Changer de langue", LocalizedStrings.CHANGE_LANGUAGE_DIALOG_TITLE);
                Assert.Equal("fr-FR", Settings.For(device).Locale);
            }
            finally
            {
                // Puts the shared manager back on the default locale even if an assertion failed,
                // so later tests in the collection read the default strings.
                manager.SetLocale(LocalizationManager.DefaultLocale);
            }
        }

        [Theory]
        [InlineData("wspdx", true)]
        [InlineData("wsdca", false)]
        public void AboutShowsVersionDownloadLinkAndTermsOutsideAirGappedRegions(string region, bool showsTerms)
        {
            using var device = new TestDevice();
            var sessions = new SessionManager { CurrentSession = new Session { RegistrationCode = new RegistrationCode { Region = new Region(region) } } };
            var output = new Output();
            Begin(new AboutWorkspacePresenter(device, sessions), output);

            Assert.Equal("Version 5.0.0.0", output.About.VersionNumber);
            Assert.Equal(device.GetUpdateUrl(null), output.About.DownLoadLink);
            // Region wspdx is expected to show the terms link and title, and wsdca to leave them
            // out. In the second case the link differs from the terms URL and the title is null.
            Assert.Equal(showsTerms, output.About.TermsAndConditionLink == AboutWorkspacePresenter.TermsAndConditionsUrl);
            Assert.Equal(showsTerms, output.About.TermsAndConditionTitle != null);
        }

        /// <summary>
        /// An empty branding address falls back to DefaultFeedbackAddress, and the subject's spaces
        /// are encoded as %20 in the mailto link.
        /// </summary>
        [Theory]
        [InlineData("help@corp.example", "mailto:help@corp.example?subject=WorkSpaces%20client%20feedback")]
        [InlineData("", "mailto:" + SendFeedbackInteractor.DefaultFeedbackAddress + "?subject=WorkSpaces%20client%20feedback")]
        public void FeedbackMailLinkGoesToTheBrandingAddressElseTheDefault(string address, string expected)
        {
            Assert.Equal(expected, new SendFeedbackInteractor().GetEmailLaunchString(address));
        }
    }
}
