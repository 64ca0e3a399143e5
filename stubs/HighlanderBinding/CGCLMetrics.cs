// Stands in for the WSP SDK's CGCLMetrics struct.
namespace WorkSpacesClient.Binding.Windows.Highlander
{
    public class CGCLMetrics
    {
        /// <summary>Mean round-trip time in milliseconds.</summary>
        public double mean_rtt { get; set; }
    }
}
