/*
 * Loads the appcast text either from a file URL or over HTTP. It then scans every element for a
 * version in the Sparkle namespace, given either as an attribute or as the element's own text,
 * keeps only the values that parse, and returns the highest.
 */
using System.Xml.Linq;

namespace WorkSpacesClient.Common.UseCases.DesktopUpdateUseCase
{
    /// <summary>Reads an appcast (a Sparkle RSS feed) from the update server or a local file.</summary>
    public class DesktopUpdateNetworkWorker : IDesktopUpdateNetworkWorker
    {
        private static readonly XNamespace Sparkle = "http://www.andymatuschak.org/xml-namespaces/sparkle";
        /// <summary>
        /// One static client is shared across all calls.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient();

        public async Task<string> GetOfferedVersionAsync(string feedUrl)
        {
            var uri = new Uri(feedUrl);
            var appcast = uri.IsFile
                ? await File.ReadAllTextAsync(uri.LocalPath).ConfigureAwait(false)
                : await HttpClient.GetStringAsync(uri).ConfigureAwait(false);
            // Versions are ordered as Version values, not as strings. Example: 3.0.1, 3.0.10 and
            // "beta" yield 3.0.10. A feed with no parseable version gives null.
            return XDocument.Parse(appcast).Descendants()
                .Select(e => (string)e.Attribute(Sparkle + "version") ?? (e.Name == Sparkle + "version" ? e.Value : null))
                .Where(version => Version.TryParse(version, out _))
                .OrderByDescending(Version.Parse)
                .FirstOrDefault();
        }
    }
}
