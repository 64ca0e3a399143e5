/*
 * Lists the localization manager's languages together with the current locale. When the user picks
 * one, it saves and applies the choice only if it matches an available locale, then closes the
 * window.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.SettingUseCase;

namespace WorkSpacesClient.Common.UseCases.ChangeLanguageUseCase
{
    /// <summary>Offers the languages the client has strings for, then switches to and saves the chosen one.</summary>
    public class ChangeLanguagePresenter : PresenterBase<IChangeLanguagePresenterOutput>, IChangeLanguagePresenterInput
    {
        private readonly ISettingsInteractor _settingsInteractor;

        public ChangeLanguagePresenter(ISettingsInteractor settingsInteractor)
        {
            _settingsInteractor = settingsInteractor;
        }

        public override Task BeginUseCase()
        {
            var manager = LocalizedStrings.LocalizationManager;
            // ToList hands the view a materialized list rather than a live enumeration.
            Output?.Populate(manager.CurrentLocale, manager.AvailableLanguages.ToList());
            return Task.CompletedTask;
        }

        public void SetNewLocale(string locale)
        {
            var manager = LocalizedStrings.LocalizationManager;
            // The comparison is exact and case-sensitive. An unknown or null locale changes
            // nothing, but the window still closes.
            if (manager.AvailableLanguages.Any(language => language.Locale == locale))
            {
                // The locale is saved before it is applied, so the setting is already stored if
                // SetLocale throws.
                _settingsInteractor.SaveLocale(locale);
                manager.SetLocale(locale);
            }
            Output?.CloseWindow();
        }
    }
}
