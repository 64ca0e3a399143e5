/*
 * Reports the local time zone id, falling back to Pacific Standard Time.
 */
using System;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Windows.Infrastructure;

public class WindowsTimeZoneService : ITimeZoneService
{
    public string GetWindowsEquivalentTimeZoneId()
    {
        try
        {
            // A blank id and any exception while reading it both return the same default, so
            // callers always get a non-empty name.
            var timeZoneId = TimeZoneInfo.Local.Id;

            if (string.IsNullOrWhiteSpace(timeZoneId))
            {
                Log.Warning("Found null or empty timezone, using default of Pacific Standard Time");
                return "Pacific Standard Time";
            }

            Log.Info($"Found Timezone of {timeZoneId}");

            return timeZoneId;
        }
        catch (Exception e)
        {
            Log.Warning(
                $"Exception during retrieving timezone of type { e.GetType() }, message { e.Message}, using default of Pacific Standard Time");
            return "Pacific Standard Time";
        }
    }
}
