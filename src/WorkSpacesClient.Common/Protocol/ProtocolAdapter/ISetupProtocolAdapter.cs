/*
 * Starts and ends a protocol session, frees a window's resources, and reports the auto-reconnect
 * state.
 */
namespace WorkSpacesClient.Common.Protocol.ProtocolAdapter
{
    public interface ISetupProtocolAdapter
    {
        bool ShuttingDown { set; }

        void Initialize();

        Task DisconnectSession();

        void ShutDown();

        void CleanupResourcesForWindow(int index);

        AutoReconnectState GetAutoReconnectState();
    }
}
