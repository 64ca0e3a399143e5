namespace WorkSpacesClient.Windows.UseCases.HelperUseCase
{
    /// <summary>Starts the client's helper processes.</summary>
    public class HelperManager : IHelperManager
    {
        public void StartUpdateHelper()
        {
            throw new NotImplementedException();
        }
    }
}
