/*
 * Keeps lock-key states in step between the client and the workspace.
 */
namespace WorkSpacesClient.Common.Protocol.ProtocolAdapter
{
    public interface IKeyboardLockKeySyncAdapter
    {
        void SetKeyboardStateUpdatedCallback(Action<LockKeyStates> action);

        void SyncLockKeys(LockKeyStates newLockKeyStates, LockKeyStates existingLockKeyStates);
    }
}
