/*
 * Which registry hive to use: current user or local machine.
 */
using Microsoft.Win32;

namespace WorkSpacesClient.Windows.Infrastructure;

enum RegistryRealm
{
    HKCU,
    HKLM
}
