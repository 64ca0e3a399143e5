namespace WorkSpacesClient.Common.Entity
{
    public class Region
    {
        private static readonly HashSet<string> LegacyUpdateRegions = new HashSet<string>
        {
            "wsiad", "wspdx", "wsdub", "wssyd", "wsnrt", "wssin"
        };

        public Region(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>Regions whose clients still read the first 64-bit appcast.</summary>
        public static bool IsLegacyUpdateRegion(string regionName) =>
            regionName != null && LegacyUpdateRegions.Contains(regionName);

        /// <summary>Isolated regions, which reach no public AWS endpoint (their update URLs are their own).</summary>
        public static bool IsAirGapped(string regionName) =>
            regionName != null && (Regions.DCA_UPDATE_URLS.ContainsKey(regionName) || Regions.LCK_UPDATE_URLS.ContainsKey(regionName));
    }
}
