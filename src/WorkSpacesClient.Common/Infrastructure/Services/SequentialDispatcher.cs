using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Common.Infrastructure.Services
{
    /// <summary>
    /// Runs actions off the caller's thread one after another, in the order they were dispatched.
    /// </summary>
    public class SequentialDispatcher
    {
        private readonly object _sync = new object();
        private Task _last = Task.CompletedTask;

        public void Dispatch(Action action)
        {
            lock (_sync)
            {
                _last = _last.ContinueWith(_ => Run(action), TaskScheduler.Default);
            }
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Log.Error($"Dispatched action failed: {e.Message}", e);
            }
        }
    }
}
