// Stands in for the WSP SDK's CGCLConnectionParams struct.
namespace WorkSpacesClient.Binding.Windows.Highlander
{
    public class CGCLConnectionParams : IDisposable
    {
        public string auth_blob { get; set; }

        public string cgs_id { get; set; }

        public string host_addr { get; set; }

        public string host_username { get; set; }

        public string host_password { get; set; }

        public string host_domain { get; set; }

        public string turn_addr { get; set; }

        public string turn_creds { get; set; }

        public string turn_user { get; set; }

        public string config_file { get; set; }

        public string session_id { get; set; }

        public string websocket_addr { get; set; }

        public CGCLScreenLayout screen_layout { get; set; }

        public void Dispose()
        {
            auth_blob = null;
            host_password = null;
            turn_creds = null;
            GC.SuppressFinalize(this);
        }
    }
}
