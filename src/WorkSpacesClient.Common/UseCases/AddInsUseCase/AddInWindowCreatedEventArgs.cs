/*
 * Event data that holds a newly created add-in window as a plain object.
 */
namespace WorkSpacesClient.Common.UseCases.AddInsUseCase
{
    public class AddInWindowCreatedEventArgs : EventArgs
    {
        public AddInWindowCreatedEventArgs(object window)
        {
            Window = window;
        }

        public object Window { get; }
    }
}
