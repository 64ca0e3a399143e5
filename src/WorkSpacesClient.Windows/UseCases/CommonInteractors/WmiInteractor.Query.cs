/*
 * Reads one WMI property by running a WQL SELECT of that property over the class and taking the
 * first instance, trimmed.
 */
using System.Management;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Windows.UseCases.CommonInteractors
{
    public partial class WmiInteractor
    {
        /// <summary>The property of the first instance of the WMI class, or an empty string when WMI has none.</summary>
        public string GetPropertyFromWmiClass(string wmiClass, string property)
        {
            try
            {
                using var searcher = new ManagementObjectSearcher($"SELECT {property} FROM {wmiClass}");
                using var results = searcher.Get();
                foreach (var item in results)
                {
                    using (item)
                    {
                        // Returning inside the loop ignores later instances. A null value also
                        // gives an empty string, so a caller cannot tell a missing value from a
                        // failed query or an empty result.
                        return item[property]?.ToString()?.Trim() ?? string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning("WMI query {0}.{1} failed: {2}", wmiClass, property, ex.Message);
            }
            return string.Empty;
        }
    }
}
