using WorkSpacesClient.Common.Infrastructure;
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
            throw new NotImplementedException();
        }

        public void SetNewLocale(string locale)
        {
            throw new NotImplementedException();
        }
    }
}
