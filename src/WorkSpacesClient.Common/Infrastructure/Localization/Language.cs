/*
 * Immutable pairing of a locale code with its display name, both set once in the constructor.
 */
namespace WorkSpacesClient.Common.Infrastructure.Localization
{
    public class Language
    {
        public Language(string locale, string name)
        {
            Locale = locale;
            Name = name;
        }

        public string Locale { get; }

        public string Name { get; }
    }
}
