/*
 * Loads the saved registrations from the persistence provider on first use, keeps them in memory,
 * and writes the whole entity back after each change. The current registration is held apart from
 * the list. On load it is taken from the first saved entry, and SetCurrentRegistration replaces
 * it, so it can exist while saving is off and the list is empty. Methods that change the list save
 * it and then publish through IRegistrationEvent, while UpdateRegistration saves but publishes
 * nothing. Registration codes are matched ignoring case.
 */
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.Events;
using WorkSpacesClient.Common.Services.Storage;

namespace WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase
{
    /// <summary>The saved registrations, kept in one file, and the registration in use.</summary>
    public class SettingPersistenceInteractor : ISettingPersistenceInteractor
    {
        private readonly IPersistenceProvider<RegistrationSettingsPersistenceEntity> _provider;
        private readonly IRegistrationEvent _registrationEvent;
        /// <summary>
        /// Null until the first LoadAsync; after that the same instance is changed in place and
        /// saved.
        /// </summary>
        private RegistrationSettingsPersistenceEntity _settings;
        /// <summary>
        /// Not stored on its own; after a restart LoadAsync takes it from the head of the list, so
        /// with saving off it comes back null.
        /// </summary>
        private RegistrationCodePersistenceEntity _current;

        public SettingPersistenceInteractor(IPersistenceProvider<RegistrationSettingsPersistenceEntity> provider,
            IRegistrationEvent registrationEvent)
        {
            _provider = provider;
            _registrationEvent = registrationEvent;
        }

        public async Task<List<RegistrationCodePersistenceEntity>> GetRegistrationList()
        {
            // ToList hands out a new list, so callers cannot reorder the stored one, though the
            // entries themselves are shared.
            return (await LoadAsync().ConfigureAwait(false)).Registrations.ToList();
        }

        public async Task<RegistrationCodePersistenceEntity> GetCurrentRegistration()
        {
            await LoadAsync().ConfigureAwait(false);
            return _current;
        }

        public async Task SetCurrentRegistration(RegistrationCodePersistenceEntity registration)
        {
            var settings = await LoadAsync().ConfigureAwait(false);
            // Setting an already saved code keeps its description and remember-me value and moves
            // it to the front instead of adding a duplicate, e.g. list [B, A] and setting A gives
            // [A, B].
            var saved = Find(settings, registration.RegistrationCode);
            if (saved != null)
            {
                registration.CustomDescription = saved.CustomDescription;
                registration.RememberMe = saved.RememberMe;
                settings.Registrations.Remove(saved);
            }
            _current = registration;
            // With saving off the registration becomes current but is not written to the list.
            if (settings.SaveRegistrations)
            {
                settings.Registrations.Insert(0, registration);
            }
            await SaveAsync().ConfigureAwait(false);
            Log.Info("Current registration is now {0} ({1})", registration.RegistrationCode, registration.RegionKey);
            _registrationEvent.PublishCurrentRegistrationChanged(ToEventItem(registration));
            PublishList();
        }

        public async Task<bool> RemoveRegistration(string registrationCode)
        {
            var settings = await LoadAsync().ConfigureAwait(false);
            var saved = Find(settings, registrationCode);
            // The in-use check compares references, which works because SetCurrentRegistration
            // inserts the same object it stores in _current.
            if (saved == null || saved == _current)
            {
                Log.Warning("Registration {0} is not removed: {1}", registrationCode, saved == null ? "not saved" : "in use");
                return false;
            }
            settings.Registrations.Remove(saved);
            await SaveAsync().ConfigureAwait(false);
            PublishList();
            return true;
        }

        public async Task UpdateRegistration(string registrationCode, string customDescription, bool rememberMe)
        {
            var settings = await LoadAsync().ConfigureAwait(false);
            // Falls back to the current registration when it is not in the list, as with saving
            // off; the change then lives only in memory, since the saved list does not hold it.
            var saved = Find(settings, registrationCode) ??
                        (string.Equals(_current?.RegistrationCode, registrationCode, StringComparison.OrdinalIgnoreCase) ? _current : null);
            if (saved == null)
            {
                Log.Warning("Registration {0} is not saved, nothing to update", registrationCode);
                return;
            }
            saved.CustomDescription = customDescription;
            saved.RememberMe = rememberMe;
            await SaveAsync().ConfigureAwait(false);
        }

        public async Task<bool> GetSaveRegistrations()
        {
            return (await LoadAsync().ConfigureAwait(false)).SaveRegistrations;
        }

        public async Task SetSaveRegistrations(bool saveRegistrations)
        {
            var settings = await LoadAsync().ConfigureAwait(false);
            if (settings.SaveRegistrations == saveRegistrations)
            {
                return;
            }
            settings.SaveRegistrations = saveRegistrations;
            // Either way the list is rebuilt: turning saving off discards every saved
            // registration, and turning it on starts the list from the current one alone.
            settings.Registrations.Clear();
            if (saveRegistrations && _current != null)
            {
                settings.Registrations.Add(_current);
            }
            await SaveAsync().ConfigureAwait(false);
            Log.Info("Saving registrations turned {0}", saveRegistrations ? "on" : "off");
            PublishList();
        }

        private async Task<RegistrationSettingsPersistenceEntity> LoadAsync()
        {
            // The second check inside covers another caller filling _settings during the await;
            // only the first loaded entity is kept, so _current is set once.
            if (_settings == null)
            {
                // A null result from the provider gives an empty entity with saving on.
                var settings = await _provider.LoadAsync().ConfigureAwait(false) ?? new RegistrationSettingsPersistenceEntity();
                if (_settings == null)
                {
                    _settings = settings;
                    _current = settings.Registrations.FirstOrDefault();
                }
            }
            return _settings;
        }

        private Task SaveAsync() => _provider.SaveAsync(_settings);

        private static RegistrationCodePersistenceEntity Find(RegistrationSettingsPersistenceEntity settings, string registrationCode) =>
            settings.Registrations.FirstOrDefault(r => string.Equals(r.RegistrationCode, registrationCode, StringComparison.OrdinalIgnoreCase));

        private void PublishList() =>
            _registrationEvent.PublishRegistrationListChanged(_settings.Registrations.Select(ToEventItem).ToList());

        private static RegistrationEventItem ToEventItem(RegistrationCodePersistenceEntity registration) =>
            new RegistrationEventItem
            {
                RegistrationCode = registration.RegistrationCode,
                RegionCode = registration.RegionKey,
                OrgName = registration.OrgName
            };
    }
}
