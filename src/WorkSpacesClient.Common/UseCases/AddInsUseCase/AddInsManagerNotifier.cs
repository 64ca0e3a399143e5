namespace WorkSpacesClient.Common.UseCases.AddInsUseCase
{
    /// <summary>Tells the window manager about each add-in window created, so it can give the window its owner.</summary>
    public class AddInsManagerNotifier : IAddInsManagerNotifier
    {
        public event EventHandler<AddInWindowCreatedEventArgs> AddInWindowCreated;

        public void NotifyAddInWindowCreated(object sender, object window)
        {
            AddInWindowCreated?.Invoke(sender, new AddInWindowCreatedEventArgs(window));
        }
    }
}
