/*
 * Tells whether a named registry value exists under a key in the current-user or local-machine
 * hive, and logs the answer.
 */
using Microsoft.Win32;
using System;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

#nullable enable
namespace WorkSpacesClient.Windows.Infrastructure
{
    internal class RegistryWorker
    {
        public static bool RegistryValueExists(RegistryRealm machineOrUser, string registryRoot, string valueName)
        {
            using RegistryKey? rk = machineOrUser == RegistryRealm.HKCU ? Registry.CurrentUser.OpenSubKey(registryRoot) :
                              machineOrUser == RegistryRealm.HKLM ? Registry.LocalMachine.OpenSubKey(registryRoot) :
                              throw new InvalidOperationException(@"parameter registryRoot must be either ""HKLM"" or ""HKCU""");
            // The key is opened read-only. A missing key leaves rk null, and a missing value gives
            // null; either way the result is false.
            var val    = rk?.GetValue(valueName);
            var exists = val != null;
            Log.Debug( "Registry value {0} {1}", registryRoot + valueName, exists ? "Exists" : "Does Not Exists");
            return exists;
        }
    }
}
