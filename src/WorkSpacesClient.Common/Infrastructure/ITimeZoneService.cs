/*
 * Supplies a time-zone identifier in its Windows form, as a string.
 */
namespace WorkSpacesClient.Common.Infrastructure
{
    public interface ITimeZoneService
    {
        string GetWindowsEquivalentTimeZoneId();
    }
}
