namespace WorkSpacesClient.Common.UseCases.StartupUseCase
{
    /// <summary>What the command line or a workspaces:// link asked the client to start with.</summary>
    public class StartUpConfigDto
    {
        public string RegistrationCode { get; set; }
        public string UserName { get; set; }
    }
}
