namespace WorkSpacesClient.Common.UseCases.StartupUseCase
{
    /// <summary>What the command line or a workspaces:// link asked the client to start with.</summary>
    public class StartUpConfigDto
    {
        public string RegistrationCode { get; set; }

        /// <summary>The SSO callback's authorization code, state and provider, when the link is one.</summary>
        public string AuthCode { get; set; }
        public string AuthState { get; set; }
        public string AuthProvider { get; set; }

        /// <summary>The file describing a session to launch directly (Homerun), from <c>--homerun FILE</c>.</summary>
        public string HomerunFile { get; set; }
    }
}
