/*
 * Dialog view model for picking a display language. The presenter calls Populate with the current
 * locale and the available languages, and that locale is stored as the baseline. IsChanged
 * compares the selected Locale against the baseline, so the view can tell whether the pick
 * differs. SaveCommand passes the selection to the presenter, while CancelCommand just closes the
 * dialog.
 */
using System.Collections.Generic;
using WorkSpacesClient.Common.Infrastructure.Localization;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.ChangeLanguageUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.Windows.UI;

namespace WorkSpacesClient.Windows.UseCases.ChangeLanguageUseCase
{
    public class ChangeLanguageViewModel : DialogViewModelBase<IChangeLanguagePresenterInput>, IChangeLanguagePresenterOutput
    {
        #region Properties
        public string Locale
        {
            get { return _locale; }
            set
            {
                SetProperty(ref _locale, value);
                // IsChanged is computed from _locale rather than stored, so its notification has
                // to be raised by hand on every selection change.
                OnPropertyChanged(nameof(IsChanged));
            }
        }
        private string _locale;
        private string _initial_locale;
        public IList<Language> Languages
        {
            get { return _languages; }
            set
            {
                SetProperty(ref _languages, value);
            }
        }
        private IList<Language> _languages = new List<Language>();
        #endregion
        public RelayCommand CancelCommand { get; }
        public RelayCommand SaveCommand { get; }

        public bool IsChanged => _locale != _initial_locale;

        public ChangeLanguageViewModel()
        {
            CancelCommand = new RelayCommand(CloseWindow);
            SaveCommand = new RelayCommand(Save);
        }

        void Save()
        {
            // Only hands the locale to the presenter; unlike CancelCommand, this method does not
            // call CloseDialog itself.
            Presenter.SetNewLocale(Locale);
        }

        public void Populate(string currentLocale, IEnumerable<Language> languages)
        {
            Locale = currentLocale;
            _initial_locale = currentLocale;
            // Copies the sequence into a new list, so later changes to the caller's source do not
            // reach the bound list.
            Languages = new List<Language>(languages);
        }

        public void CloseWindow()
        {
            CloseDialog();
        }

        public override string DialogTitle => LocalizedStrings.CHANGE_LANGUAGE_DIALOG_TITLE;
    }
}
