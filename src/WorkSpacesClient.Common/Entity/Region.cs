namespace WorkSpacesClient.Common.Entity
{
    public class Region
    {
        private static readonly HashSet<string> LegacyUpdateRegions = new HashSet<string>
        {
            "wsiad", "wspdx", "wsdub", "wssyd", "wsnrt", "wssin"
        };

        private static readonly Dictionary<string, string> FriendlyNames = new Dictionary<string, string>
        {
            { "wsiad", "US East (N. Virginia)" }, { "wspdx", "US West (Oregon)" }, { "wsdub", "Europe (Ireland)" },
            { "wsfra", "Europe (Frankfurt)" }, { "wslhr", "Europe (London)" }, { "wssyd", "Asia Pacific (Sydney)" },
            { "wsnrt", "Asia Pacific (Tokyo)" }, { "wssin", "Asia Pacific (Singapore)" }, { "wsicn", "Asia Pacific (Seoul)" },
            { "wsbom", "Asia Pacific (Mumbai)" }, { "wsyul", "Canada (Central)" }, { "wsgru", "South America (Sao Paulo)" }
        };

        public Region(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>Regions whose clients still read the first 64-bit appcast.</summary>
        public static bool IsLegacyUpdateRegion(string regionName) =>
            regionName != null && LegacyUpdateRegions.Contains(regionName);

        /// <summary>The name a person knows the region by; the region key itself when it has none.</summary>
        public static string GetFriendlyName(string regionName) =>
            regionName != null && FriendlyNames.TryGetValue(regionName, out var name) ? name : regionName;

        /// <summary>Isolated regions, which reach no public AWS endpoint (their update URLs are their own).</summary>
        public static bool IsAirGapped(string regionName) =>
            regionName != null && (Regions.DCA_UPDATE_URLS.ContainsKey(regionName) || Regions.LCK_UPDATE_URLS.ContainsKey(regionName));
    }
}
