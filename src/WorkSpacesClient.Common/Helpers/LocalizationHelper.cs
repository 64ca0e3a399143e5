/*
 * Supplies the update banner's three texts from the localized strings; only the primary label is a
 * format string, and the product version fills its first placeholder.
 */
using WorkSpacesClient.Common.Services.Localization;

namespace WorkSpacesClient.Common.Helpers
{
    /// <summary>The texts of the banner that offers a newer client.</summary>
    public static class LocalizationHelper
    {
        public static string GetUpdateBannerPrimaryLabel(string productVersion) =>
            string.Format(LocalizedStrings.UPDATE_BANNER_PRIMARY_LABEL, productVersion);

        public static string GetUpdateBannerSecondaryLabel() => LocalizedStrings.UPDATE_BANNER_SECONDARY_LABEL;

        public static string GetUpdateBannerReleaseNotesButtonText() => LocalizedStrings.UPDATE_BANNER_RELEASE_NOTES_BUTTON;
    }
}
