namespace WorkSpacesClient.Common.InSession
{
    /// <summary>Runs work on the UI thread.</summary>
    public interface IMainThread
    {
        void ExecuteOnMainThread(Action action);
    }
}
