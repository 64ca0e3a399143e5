using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Interop;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Windows.InSession.Keyboard;
using WorkSpacesClient.Windows.InSession.Mouse;

namespace WorkSpacesClient.Windows.WindowManager;

public interface IWpfWindowManager : IWindowManager, IMainThread, IAppState
{
    HwndSource WindowSource { get; }

    IntPtr[] WindowHandles { get; }

    /// <summary>
    /// Realigns how the secure window is placed on user's monitor topology.
    /// The realignment is based on Z-Layers configuration and retrieved user's monitor topology
    /// </summary>
    /// <param name="topologies">The user's monitor topology</param>
    void RealignWindowOrderBasedOnRetrievedTopologies(List<Topology> topologies);

    void UpdateCursor(System.Windows.Forms.Cursor cursor);

    /// <summary>
    /// Takes the same four handlers as SetupInsessionForAutoReconnect.
    /// </summary>
    void SetupInSession(
        IWindowsKeyboardSyncHandler keyboardHandler,
        WindowsMouseEventHandler mouseEventHandler,
        TopologyChangedHandler topologyChangedHandler,
        WindowsKeyboardBlocker keyboardBlocker);

    /// <summary>
    /// Auto-reconnect variant of SetupInSession, with identical parameters.
    /// </summary>
    void SetupInsessionForAutoReconnect(
        IWindowsKeyboardSyncHandler keyboardHandler,
        WindowsMouseEventHandler mouseEventHandler,
        TopologyChangedHandler topologyChangedHandler,
        WindowsKeyboardBlocker keyboardBlocker);

    bool IsMenuActive();

    string GetCurrentProtocolName();

    ContentControl GetContentControlAt(int index);

    void HandleWindowActivated();
}
