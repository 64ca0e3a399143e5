/*
 * Reads settings from a per-namespace subkey under HKEY_LOCAL_MACHINE\SOFTWARE and converts them
 * to the type the caller asks for, while writing is refused. GetRegistryBasePath maps each
 * namespace to its subkey. A namespace with no mapping, or a value that is absent, makes the read
 * throw rather than return a default.
 */
using System;
using WorkSpacesClient.Common.UseCases.ExternalSettingsUseCase;
using Microsoft.Win32;

namespace WorkSpacesClient.Windows.UseCases.ExternalSettingsUseCase
{
    internal class WindowsExternalSettingsGateway : IExternalSettingsGateway
    {
        private const string BaseRegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\";

        public T ReadExternalSetting<T>(ExternalSettingsNamespace settingsNamespace, string regValue)
        {
            var regBasePath = GetRegistryBasePath(settingsNamespace);
            if (regBasePath == null)
            {
                throw new ArgumentException($"No Registry path to read for namespace: {settingsNamespace}");
            }
            var regKey = BaseRegistryPath + regBasePath;
            var regObj = Registry.GetValue(regKey, regValue, null);
            if (regObj == null)
            {
                throw new Exception("No value for key: " + regKey + "\\" + regValue);
            }
            // Convert.ChangeType turns the stored object into T. For example, a DWORD read as int
            // 1 becomes true for bool, and a string "30" becomes 30 for int. An unconvertible
            // value throws.
            return (T) Convert.ChangeType(regObj, typeof(T));

        }

        public void WriteExternalSetting<T>(ExternalSettingsNamespace settingsNamespace, string key, T data)
        {
            throw new NotImplementedException("HKLM write access not allowed");
        }

        private string GetRegistryBasePath(ExternalSettingsNamespace settingsNamespace)
        {
            // Only the Common namespace has a subkey; every other value maps to null, which
            // ReadExternalSetting rejects.
            switch (settingsNamespace)
            {
                case ExternalSettingsNamespace.Common:
                    return @"Amazon\Amazon WorkSpaces Client";
                default:
                    return null;
            }
        }
    }
}
