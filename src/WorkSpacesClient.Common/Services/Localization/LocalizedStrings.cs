namespace WorkSpacesClient.Common.Services.Localization
{
    /// <summary>The client's strings by key, in the language <see cref="LocalizationManager"/> holds.</summary>
    public static partial class LocalizedStrings
    {
        public static LocalizationManager LocalizationManager { get; } = new LocalizationManager();
    }
}
