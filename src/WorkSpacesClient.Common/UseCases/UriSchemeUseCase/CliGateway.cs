using WorkSpacesClient.Common.UseCases.StartupUseCase;

namespace WorkSpacesClient.Common.UseCases.UriSchemeUseCase
{
    /// <summary>Reads the command line the client was started with.</summary>
    public class CliGateway
    {
        public void SetArguments(string[] args)
        {
            throw new NotImplementedException();
        }

        public StartUpConfigDto GetStartUpConfig()
        {
            throw new NotImplementedException();
        }
    }
}
