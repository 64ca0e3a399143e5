using WorkSpacesClient.Common.UseCases.StartupUseCase;

namespace WorkSpacesClient.Common.UseCases.UriSchemeUseCase
{
    /// <summary>Reads the workspaces:// link the client was started with.</summary>
    public class UriSchemeGateway
    {
        public void SetUri(string uri)
        {
            throw new NotImplementedException();
        }

        public StartUpConfigDto GetStartUpConfig()
        {
            throw new NotImplementedException();
        }
    }
}
