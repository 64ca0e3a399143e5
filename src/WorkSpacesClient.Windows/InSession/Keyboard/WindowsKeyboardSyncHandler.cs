/*
 * Wraps a protocol keyboard handler and records every virtual key it sends down, so that a focus
 * change can send a key-up for each one still held. Workspace lock-key states come in through the
 * adapter callback and are stored. The comparison with the local Caps, Num, Scroll and Kana
 * toggles runs on the main thread, and only while a session window has focus. When they differ,
 * the local states are pushed to the workspace and then taken as the workspace's new state.
 * Dispose detaches both subscriptions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.InSession.Plugins.Display;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter.KeyboardAdapter;
using WorkSpacesClient.Windows.WindowManager;

namespace WorkSpacesClient.Windows.InSession.Keyboard
{
    /// <summary>
    /// Sends the session windows' keys through a protocol handler, remembers which keys are down so none stays
    /// stuck in the workspace when the focus leaves, and keeps the lock keys in step with the workspace.
    /// </summary>
    public class WindowsKeyboardSyncHandler : IWindowsKeyboardSyncHandler
    {
        private readonly IWindowsKeyboardEventHandler _keyboardHandler;
        private readonly IKeyboardLockKeySyncAdapter _lockKeySyncAdapter;
        private readonly IMainThread _mainThread;
        private readonly FocusEvent _focusEvent;
        private readonly IWpfWindowManager _windowManager;
        private readonly WorkspaceHostOS _hostOS;
        /// <summary>
        /// Holds virtual-key codes only; scan codes sent through SendScanCode are not tracked.
        /// </summary>
        private readonly HashSet<Keys> _keysDown = new HashSet<Keys>();
        private readonly object _lock = new object();
        /// <summary>
        /// Null until the first workspace update, which keeps SyncLockKeys from doing anything
        /// before then.
        /// </summary>
        private LockKeyStates _workspaceLockKeyStates;
        private bool _disposed;

        public WindowsKeyboardSyncHandler(IWindowsKeyboardEventHandler keyboardHandler,
            IKeyboardLockKeySyncAdapter lockKeySyncAdapter,
            IMainThread mainThread,
            FocusEvent focusEvent,
            IWpfWindowManager windowManager,
            WorkspaceHostOS hostOS)
        {
            _keyboardHandler = keyboardHandler;
            _lockKeySyncAdapter = lockKeySyncAdapter;
            _mainThread = mainThread;
            _focusEvent = focusEvent;
            _windowManager = windowManager;
            _hostOS = hostOS;

            // Both the lock-key adapter and the focus event are optional, and every use of them
            // checks for null.
            _lockKeySyncAdapter?.SetKeyboardStateUpdatedCallback(OnWorkspaceLockKeysUpdated);
            if (_focusEvent != null)
            {
                _focusEvent.FocusChanged += OnFocusChanged;
            }
        }

        public void KeyChanged(System.Windows.Input.KeyEventArgs e)
        {
            var virtualKey = KeyboardMap.MapKeyToVirtualKeyCode(WindowsKeyCodeKeyboardHandler.RealKey(e));
            // A key that maps to 0 is not tracked but is still passed to the inner handler.
            if (virtualKey != 0)
            {
                SetKeyDownState((Keys)virtualKey, e.IsDown);
            }

            _keyboardHandler.KeyChanged(e);
        }

        public void SendVirtualKey(Keys key, bool isDown)
        {
            SetKeyDownState(key, isDown);
            _keyboardHandler.SendVirtualKey(key, isDown);
        }

        public void SendScanCode(uint scanCode, bool isDown, bool isExtended)
        {
            _keyboardHandler.SendScanCode(scanCode, isDown, isExtended);
        }

        public void SetKeyDownState(Keys key, bool isDown)
        {
            lock (_lock)
            {
                // A set, so auto-repeated key-downs are recorded once, and releasing a key that
                // was never recorded does nothing.
                if (isDown)
                {
                    _keysDown.Add(key);
                }
                else
                {
                    _keysDown.Remove(key);
                }
            }
        }

        public void ReSyncKeys()
        {
            List<Keys> keysDown;
            lock (_lock)
            {
                // The copy and clear happen under the lock, and the key-ups are sent outside it.
                // For example, Ctrl+C held when focus leaves produces two key-ups.
                keysDown = _keysDown.ToList();
                _keysDown.Clear();
            }

            foreach (var key in keysDown)
            {
                Log.Debug($"Releasing key {key} left down in the workspace");
                // Goes to the inner handler directly because the set was already cleared above.
                _keyboardHandler.SendVirtualKey(key, false);
            }

            SyncLockKeys();
        }

        public bool ShouldBlockEscape()
        {
            // Escape is blocked only while a session window has focus and the window manager
            // reports no active menu; without a focus event it is never blocked.
            return _focusEvent != null && _focusEvent.HasFocus && !_windowManager.IsMenuActive();
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // Set first, so a repeated Dispose returns early and any lock-key sync already queued
            // does nothing.
            _disposed = true;
            if (_focusEvent != null)
            {
                _focusEvent.FocusChanged -= OnFocusChanged;
            }

            _lockKeySyncAdapter?.SetKeyboardStateUpdatedCallback(null);
        }

        private void OnFocusChanged(object sender, bool hasFocus)
        {
            // The focus value is ignored: gaining and losing focus both release held keys and
            // recheck the lock keys.
            _mainThread.ExecuteOnMainThread(ReSyncKeys);
        }

        private void OnWorkspaceLockKeysUpdated(LockKeyStates workspaceLockKeyStates)
        {
            // Stored on the calling thread; the comparison is queued to the main thread, where
            // SyncLockKeys reads the WPF keyboard state.
            _workspaceLockKeyStates = workspaceLockKeyStates;
            _mainThread.ExecuteOnMainThread(SyncLockKeys);
        }

        private void SyncLockKeys()
        {
            if (_disposed || _lockKeySyncAdapter == null || _workspaceLockKeyStates == null)
            {
                return;
            }

            // Without focus, the local states are not pushed; the next focus change tries again
            // through ReSyncKeys.
            if (_focusEvent != null && !_focusEvent.HasFocus)
            {
                return;
            }

            var localLockKeyStates = new LockKeyStates
            {
                CapsLock = System.Windows.Input.Keyboard.IsKeyToggled(Key.CapsLock),
                NumLock = System.Windows.Input.Keyboard.IsKeyToggled(Key.NumLock),
                ScrollLock = System.Windows.Input.Keyboard.IsKeyToggled(Key.Scroll),
                Kana = System.Windows.Input.Keyboard.IsKeyToggled(Key.KanaMode)
            };

            // Kana counts only for Windows hosts. For other hosts the workspace's Kana value is
            // copied into the local states, so the sync leaves Kana unchanged; for example, Caps
            // on locally but off in the workspace changes only Caps.
            var includeKana = _hostOS == WorkspaceHostOS.Windows;
            if (localLockKeyStates.SameAs(_workspaceLockKeyStates, includeKana))
            {
                return;
            }

            Log.Debug($"Syncing lock keys: local {localLockKeyStates}, workspace {_workspaceLockKeyStates}");
            if (!includeKana)
            {
                localLockKeyStates.Kana = _workspaceLockKeyStates.Kana;
            }

            _lockKeySyncAdapter.SyncLockKeys(localLockKeyStates, _workspaceLockKeyStates);
            // The pushed states become the assumed workspace states, so a repeated sync without a
            // new update returns at the comparison above.
            _workspaceLockKeyStates = localLockKeyStates;
        }
    }
}
