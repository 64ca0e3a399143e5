/*
 * Adds disposable key-state tracking to the keyboard sink: resyncing keys, setting one key's down
 * state, and deciding whether Escape is blocked.
 */
using System;
using System.Windows.Forms;

namespace WorkSpacesClient.Windows.InSession.Keyboard
{
    public interface IWindowsKeyboardSyncHandler : IWindowsKeyboardEventHandler, IDisposable
    {
        void ReSyncKeys();

        void SetKeyDownState(Keys key, bool isDown);

        bool ShouldBlockEscape();
    }
}
