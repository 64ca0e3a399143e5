namespace WorkSpacesClient.Common.UseCases.AddInsUseCase
{
    public class AddInsManager : IAddInsManager
    {
        private readonly IAddInsWindowManager _addInsWindowManager;
        private readonly IAddInRouter _addInRouter;

        public AddInsManager(IAddInsWindowManager addInsWindowManager, IAddInRouter addInRouter)
        {
            _addInsWindowManager = addInsWindowManager;
            _addInRouter = addInRouter;
        }
    }
}
