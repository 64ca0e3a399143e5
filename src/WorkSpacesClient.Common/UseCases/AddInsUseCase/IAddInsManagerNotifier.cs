/*
 * Raises an event with each add-in window created, for subscribers to handle.
 */
namespace WorkSpacesClient.Common.UseCases.AddInsUseCase
{
    public interface IAddInsManagerNotifier
    {
        event EventHandler<AddInWindowCreatedEventArgs> AddInWindowCreated;

        void NotifyAddInWindowCreated(object sender, object window);
    }
}
