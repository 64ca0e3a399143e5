using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.ChangeLanguageUseCase
{
    /// <summary>
    /// The change-language view's only call passes the chosen locale; the window then closes.
    /// </summary>
    public interface IChangeLanguagePresenterInput : IPresenterInputBase
    {
        void SetNewLocale(string locale);
    }
}
