using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Localization;

namespace WorkSpacesClient.Common.UseCases.ChangeLanguageUseCase
{
    /// <summary>
    /// Lets the presenter fill the language list for the current locale and close the window
    /// afterwards.
    /// </summary>
    public interface IChangeLanguagePresenterOutput : IPresenterOutputBase
    {
        void Populate(string currentLocale, IEnumerable<Language> languages);
        void CloseWindow();
    }
}
