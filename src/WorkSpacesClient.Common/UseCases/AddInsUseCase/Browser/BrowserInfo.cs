/*
 * Describes one installed browser and types it from its name with case-insensitive substring
 * checks: Chrome, then Firefox, then Edge, otherwise Unknown, and null for an empty name.
 */
using WorkSpacesClient.Common.UseCases.AddInsUseCase.Data;

namespace WorkSpacesClient.Common.UseCases.AddInsUseCase.Browser
{
    /// <summary>An installed browser; its type is read from its name.</summary>
    public class BrowserInfo
    {
        public BrowserInfo(string name, string path, string version)
        {
            Name = name;
            Path = path;
            Version = version;
            Type = TypeFromName(name);
        }

        public string Name { get; }

        public string Path { get; }

        public string Version { get; }

        public BrowserType? Type { get; }

        private static BrowserType? TypeFromName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            // The checks run in order, so a name containing both Chrome and Edge is typed Chrome.
            if (name.Contains("Chrome", StringComparison.OrdinalIgnoreCase))
            {
                return BrowserType.Chrome;
            }
            if (name.Contains("Firefox", StringComparison.OrdinalIgnoreCase))
            {
                return BrowserType.Firefox;
            }
            if (name.Contains("Edge", StringComparison.OrdinalIgnoreCase))
            {
                return BrowserType.MicrosoftEdge;
            }
            return BrowserType.Unknown;
        }

        public override string ToString()
        {
            // The trailing newline puts each browser on its own line when several entries are
            // joined.
            return $"{Name} {Version} ({Path}){Environment.NewLine}";
        }
    }
}
