/*
 * Mirrors registration changes into JSON files in the Data folder under the device's base
 * directory, and picks the appcast file name used for updates. The constructor subscribes to two
 * registration events. The current-registration handler writes UserSettings.json and, the first
 * time the Data folder exists, also copies the stored registration list into
 * RegistrationList.json. The list handler rewrites RegistrationList.json. Writes are skipped when
 * the Data directory is missing, failures are logged rather than thrown, and Dispose unsubscribes
 * both handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.UseCases.DesktopUpdateUseCase;
namespace WorkSpacesClient.Windows.UseCases.DesktopUpdateUseCase
{
    public class DesktopUpdateInfoWorker : IDesktopUpdateInfoWorker, IDisposable
    {
        private const string JSONSuffix = ".json";
        private const string Appcast32BitFileName = "WorkSpacesAppCast.xml";
        private const string Appcast64BitFileName = "WorkSpacesAppCastx64.xml";
        private const string Appcast64BitFileNameV2 = "WorkSpacesAppCastx64V2.xml";

        public DesktopUpdateInfoWorker(IDevice deviceInfo, WorkSpacesClient.Common.Services.Storage.IFile fileWorker,
            Common.Infrastructure.Events.IRegistrationEvent registrationChangeEvent,
            WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase.ISettingPersistenceInteractor settingPersistenceInteractor)
        {
            this._device = deviceInfo;
            // Both paths are fixed at construction. The Data folder is never created here, only
            // checked for existence before each write.
            _registrationFilePath = Path.Combine(_device.BaseDirectory, "Data", "UserSettings.json");
            _registrationListFilePath = Path.Combine(_device.BaseDirectory, "Data", "RegistrationList.json");
            this._fileWorker = fileWorker;
            this._registrationChangeEvent = registrationChangeEvent;
            this._settingPersistenceInteractor = settingPersistenceInteractor;

            _registrationChangeEvent.CurrentRegistrationChangeHandler += HandleRegistrationChangedAsync;
            _registrationChangeEvent.RegistrationListChangeHandler += HandleRegistratonListChanged;
        }

        /// <summary>
        /// On a 64-bit OS, the V2 file is used unless the region is a legacy update region. On a
        /// 32-bit OS, the 32-bit file is always used. For example, a 64-bit OS with an empty region
        /// skips the legacy check and gets the V2 name.
        /// </summary>
        public string GetAppcastFileName(string endPointRegion)
        {
            if (Environment.Is64BitOperatingSystem)
            {
                // The region is lowercased before the legacy lookup, and a null or empty region
                // never reaches it.
                if (!string.IsNullOrEmpty(endPointRegion) && Common.Entity.Region.IsLegacyUpdateRegion(endPointRegion.ToLowerInvariant()))
                {
                    return Appcast64BitFileName;
                }
                return Appcast64BitFileNameV2;
            }
            return Appcast32BitFileName;
        }

        /// <summary>
        /// This is an async void event handler, so no task exists to observe failures. The
        /// try/catch is what keeps exceptions, including those from the awaited registration-list
        /// load, from escaping into the event source.
        /// </summary>
        private async void HandleRegistrationChangedAsync(object sender, Common.Infrastructure.Events.CurrentRegistrationChangedEventArgs args)
        {
            try
            {
                var updatedReg = args?.UpdatedCurrentRegistration;
                if (updatedReg != null)
                {
                    var currentRegistration = new WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase.RegistrationCodePersistenceEntity()
                    {
                        RegistrationCode = updatedReg.RegistrationCode,
                        RegionKey = updatedReg.RegionCode,
                        OrgName = updatedReg.OrgName
                    };
                    // The file is overwritten with an entity that has only CurrentRegistration
                    // set; any other properties are written with their default values.
                    var content = new WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase.UserSettingsPersistenceEntity()
                    {
                        CurrentRegistration = currentRegistration
                    };
                    Save(content);
                }

                // The registration list is copied at most once per instance, on the first event
                // where the Data folder exists. If the folder is missing, the flag stays false and
                // the copy is retried on the next event. Save's result is not checked, so the flag
                // is set even if that write failed.
                if (!_initRegistrationList)
                {
                    if (Directory.Exists(Path.GetDirectoryName(_registrationFilePath)))
                    {
                        var regList = await _settingPersistenceInteractor.GetRegistrationList();
                        Save(regList);
                        _initRegistrationList = true;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Error in handling registration changed, " + e.Message);
            }
        }

        /// <summary>
        /// Runs synchronously and maps each entry's RegionCode to the persisted RegionKey.
        /// </summary>
        private void HandleRegistratonListChanged(object sender, Common.Infrastructure.Events.RegistrationListChangedEventArgs args)
        {
            var updatedReg = args?.UpdatedCurrentRegList;
            if (updatedReg != null)
            {
                var transRegList = updatedReg.Select(d => new WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase.RegistrationCodePersistenceEntity()
                {
                    RegistrationCode = d.RegistrationCode,
                    RegionKey = d.RegionCode,
                    OrgName = d.OrgName
                });
                // Select is lazy; ToList runs the mapping once before the list is serialized.
                Save(transRegList.ToList());
            }
        }

        /// <summary>
        /// Returns true only when the file was written. It returns false when the directory is
        /// missing or the write throws. The handlers ignore the result.
        /// </summary>
        private bool Save(WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase.UserSettingsPersistenceEntity content)
        {
            try
            {
                if (Directory.Exists(Path.GetDirectoryName(_registrationFilePath)))
                {
                    _fileWorker.SaveFile(_registrationFilePath, JsonConvert.SerializeObject(content, Formatting.Indented));
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error occurs while writing to file. Detail: " + ex?.ToString());
            }
            return false;
        }

        private bool Save(List<WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase.RegistrationCodePersistenceEntity> content)
        {
            try
            {
                if (Directory.Exists(Path.GetDirectoryName(_registrationListFilePath)))
                {
                    _fileWorker.SaveFile(_registrationListFilePath, JsonConvert.SerializeObject(content, Formatting.Indented));
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error occurs while writing to file. Detail: " + ex?.ToString());
            }
            return false;
        }

        #region IDisposable Support
        private readonly IDevice _device;
        private readonly Common.Infrastructure.Events.IRegistrationEvent _registrationChangeEvent;
        private readonly WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase.ISettingPersistenceInteractor _settingPersistenceInteractor;

        /// <summary>
        /// A reference to the IFile worker to write files.
        /// </summary>
        private readonly WorkSpacesClient.Common.Services.Storage.IFile _fileWorker;

        private readonly string _registrationFilePath;
        private readonly string _registrationListFilePath;
        private bool disposedValue = false; // To detect redundant calls
        /// <summary>
        /// Set once the registration list has been written on a current-registration change, so
        /// that later changes skip the copy.
        /// </summary>
        private bool _initRegistrationList = false;
        /// <summary>
        /// Handlers are detached only on the first call with disposing true. Later calls, or a call
        /// with disposing false, detach nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _registrationChangeEvent.CurrentRegistrationChangeHandler -= HandleRegistrationChangedAsync;
                    _registrationChangeEvent.RegistrationListChangeHandler -= HandleRegistratonListChanged;
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
