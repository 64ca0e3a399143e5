/*
 * Checks LocalizationManager's locale switching and key lookup. An unknown locale raises no change
 * and leaves the default in place, while a known one raises the indexer change. A lookup of an
 * unknown key returns the key itself, and every string property of LocalizedStrings must return
 * something other than its own name.
 */
using System.ComponentModel;
using WorkSpacesClient.Common.Services.Localization;
using Xunit;

namespace WorkSpacesClient.Tests.Infrastructure
{
    /// <summary>
    /// LocalizedStrings is process-wide and MenuTests switches its locale, so sharing a collection
    /// keeps the English assertions from running alongside it.
    /// </summary>
    [Collection("LocalizedStrings")]
    public class LocalizationManagerTests
    {
        [Fact]
        public void SwitchingLanguageRaisesTheChangeAndAnUnknownOneKeepsTheCurrent()
        {
            var manager = new LocalizationManager();
            var changes = new List<string>();
            manager.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            manager.SetLocale("xx-XX");
            Assert.Empty(changes);
            Assert.Equal(LocalizationManager.DefaultLocale, manager.CurrentLocale);

            // Uses the last listed language, which the assertions expect to differ from the
            // current locale.
            var other = manager.AvailableLanguages.Last().Locale;
            manager.SetLocale(other);
            // "Item[]" is the property name used to signal that indexer values changed, so
            // bindings like manager[key] refresh.
            Assert.Contains("Item[]", changes);
            Assert.Equal(other, manager.CurrentLocale);
        }

        [Fact]
        public void EveryKeyHasAStringAndAnUnknownKeyShowsItself()
        {
            var manager = new LocalizationManager();
            Assert.Equal("Change language", LocalizedStrings.CHANGE_LANGUAGE_DIALOG_TITLE);
            Assert.Equal("NOT_A_KEY", manager["NOT_A_KEY"]);
            foreach (var property in typeof(LocalizedStrings).GetProperties().Where(p => p.PropertyType == typeof(string)))
            {
                // A value equal to the property name means the lookup fell back to the key, as the
                // NOT_A_KEY line shows for unknown keys.
                Assert.NotEqual(property.Name, property.GetValue(null));
            }
        }
    }
}
