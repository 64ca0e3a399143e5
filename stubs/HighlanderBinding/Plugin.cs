// Stands in for the WSP SDK's Plugin struct (a virtual channel a client plugin uses).
namespace WorkSpacesClient.Binding.Windows.Highlander
{
    public class Plugin : IDisposable
    {
        public int channel_id { get; set; }

        public string channel_name { get; set; }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
