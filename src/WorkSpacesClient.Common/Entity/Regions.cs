/*
 * Maps each region key whose update feed is not the default one to its own feed URL, with one
 * entry per table.
 */
namespace WorkSpacesClient.Common.Entity
{
    /// <summary>Update feeds of the regions that do not use the default update URL.</summary>
    public static class Regions
    {
        /// <summary>
        /// Region.IsAirGapped treats any key in this table or in LCK_UPDATE_URLS as isolated;
        /// APA_UPDATE_URLS is not checked there.
        /// </summary>
        public static readonly IDictionary<string, string> DCA_UPDATE_URLS = new Dictionary<string, string>
        {
            { "wsdca", "https://workspaces-client-updates.dca.amazonaws.com/" }
        };

        public static readonly IDictionary<string, string> APA_UPDATE_URLS = new Dictionary<string, string>
        {
            { "wsbjs", "https://workspaces-client-updates.s3.cn-north-1.amazonaws.com.cn/" }
        };

        public static readonly IDictionary<string, string> LCK_UPDATE_URLS = new Dictionary<string, string>
        {
            { "wslck", "https://workspaces-client-updates.lck.amazonaws.com/" }
        };
    }
}
