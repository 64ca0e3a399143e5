using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.UseCases.StartupUseCase;

namespace WorkSpacesClient.Common.UseCases.UriSchemeUseCase
{
    /// <summary>
    /// Reads the workspaces:// link the client was started with: <c>workspaces://registrationcode</c>, or the
    /// query key <c>regcode</c>; an SSO callback carries <c>code</c>, <c>state</c> and <c>provider</c>.
    /// </summary>
    public class UriSchemeGateway
    {
        private const string Scheme = "workspaces://";
        private StartUpConfigDto _startUpConfig;

        public void SetUri(string uri)
        {
            if (uri == null || !uri.StartsWith(Scheme, StringComparison.OrdinalIgnoreCase))
            {
                Log.Warning("Not a {0} link, ignored", Scheme);
                return;
            }
            var link = uri.Substring(Scheme.Length);
            var queryStart = link.IndexOf('?');
            var authority = Uri.UnescapeDataString((queryStart < 0 ? link : link.Substring(0, queryStart)).TrimEnd('/'));
            var query = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in queryStart < 0 ? Array.Empty<string>() : link.Substring(queryStart + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split('=', 2);
                query[parts[0]] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty;
            }
            _startUpConfig = new StartUpConfigDto
            {
                RegistrationCode = authority.Length > 0 ? authority : query.GetValueOrDefault("regcode"),
                AuthCode = query.GetValueOrDefault("code"),
                AuthState = query.GetValueOrDefault("state"),
                AuthProvider = query.GetValueOrDefault("provider")
            };
            Log.Info("Started by a link: registration code {0}, SSO callback {1}", _startUpConfig.RegistrationCode,
                _startUpConfig.AuthState != null);
        }

        /// <summary>What the link asked for, or null when the client was not started by one.</summary>
        public StartUpConfigDto GetStartUpConfig() => _startUpConfig;
    }
}
