namespace WorkSpacesClient.Common.Events
{
    /// <summary>Tells its listeners which use case (presenter type) the main window navigates to.</summary>
    public class NavigatingEvent
    {
        public event EventHandler<Type> NavigatingTo;

        public void PublishNavigatingTo(Type presenterType)
        {
            NavigatingTo?.Invoke(this, presenterType);
        }
    }
}
