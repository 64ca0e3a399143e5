/*
 * Serves the client's strings by key from JSON resources embedded in this assembly, one resource
 * per locale, named after the locale with a .json ending. The English table is read once in the
 * constructor and stays the fallback for every later language, while _strings points at the
 * current language's table. SetLocale swaps the table only when a resource for that locale exists.
 * It then raises change events so views bound to the indexer and to CurrentLocale re-read their
 * text.
 */
using System.ComponentModel;
using System.Globalization;
using Newtonsoft.Json;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.Localization;

namespace WorkSpacesClient.Common.Services.Localization
{
    /// <summary>
    /// The client's strings in the current language, read from the JSON resources shipped with this library.
    /// A key the current language lacks falls back to English, and an unknown key to itself.
    /// </summary>
    public class LocalizationManager : INotifyPropertyChanged
    {
        public const string DefaultLocale = "en-US";
        /// <summary>
        /// The property name that bindings use for an indexer; raising it refreshes every bound key
        /// at once.
        /// </summary>
        private const string IndexerName = "Item[]";

        private readonly IReadOnlyDictionary<string, string> _defaultStrings;
        private IReadOnlyDictionary<string, string> _strings;

        public event PropertyChangedEventHandler PropertyChanged;

        public LocalizationManager()
        {
            _defaultStrings = ReadStrings(DefaultLocale);
            _strings = _defaultStrings;
            CurrentLocale = DefaultLocale;
        }

        public string CurrentLocale { get; private set; }

        public string this[string key]
        {
            get
            {
                if (key == null)
                {
                    return string.Empty;
                }
                // Lookup falls back from the current table to English, then to the key itself: a
                // key only English has returns the English text, and an unknown key such as
                // MISSING returns MISSING.
                return _strings.TryGetValue(key, out var value) || _defaultStrings.TryGetValue(key, out value) ? value : key;
            }
        }

        /// <summary>The languages the client has strings for.</summary>
        public IEnumerable<Language> AvailableLanguages =>
            typeof(LocalizationManager).Assembly.GetManifestResourceNames()
                .Where(name => name.EndsWith(".json", StringComparison.Ordinal))
                .Select(name => Path.GetFileNameWithoutExtension(name))
                .OrderBy(locale => locale, StringComparer.Ordinal)
                .Select(locale => new Language(locale, new CultureInfo(locale).NativeName));

        public void SetLocale(string locale)
        {
            var strings = ReadStrings(locale);
            // A locale with no resource leaves both the current table and CurrentLocale unchanged.
            if (strings == null)
            {
                Log.Warning("No strings for locale {0}, keeping {1}", locale, CurrentLocale);
                return;
            }
            _strings = strings;
            CurrentLocale = locale;
            Log.Info("Language changed to {0}", locale);
            // Both fields are set before the events are raised, so handlers already read the new
            // language.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(IndexerName));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentLocale)));
        }

        private static IReadOnlyDictionary<string, string> ReadStrings(string locale)
        {
            using var stream = typeof(LocalizationManager).Assembly.GetManifestResourceStream(locale + ".json");
            if (stream == null)
            {
                return null;
            }
            using var reader = new StreamReader(stream);
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd());
        }
    }
}
