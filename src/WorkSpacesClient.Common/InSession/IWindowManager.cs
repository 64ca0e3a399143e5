/*
 * Declares what in-session code needs from the window layer: per-window image buffers, view sizes
 * and redraws addressed by window index, screen topologies for layout requests, transition views,
 * dialogs and a replaceable Ctrl+Alt+Del handler. Through its base interfaces it also runs work on
 * the UI thread and serves the disconnect and Ctrl+Alt+Del menu actions.
 */
using System.Drawing;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.UseCases.MenuUseCase.MenuActions;

namespace WorkSpacesClient.Common.InSession
{
    /// <summary>Manages the windows of the streaming session.</summary>
    public interface IWindowManager : IMainThread, IDisconnectWorkspaceMenuAction, ISendCtrlAltDeleteMenuAction
    {
        void SetSessionFactory(ISessionFactory sessionFactory);

        /// <summary>
        /// TopologyChangedHandler compares successive results of this call to decide whether to
        /// request a new layout.
        /// </summary>
        List<Topology> GetProtocolTopologies();

        int GetInsessionWindowCount();

        void CloseInSession(DisconnectReason reason, string reasonDetail);

        void BeginReconnectSession();

        void EndReconnectSession();

        void OnStreamingStarted();

        void CloseAllDialogs();

        void UpdateWindowViewSize(int index, Rectangle viewSize);

        void SetAgentPerceivedWindowDimension(int index, Rectangle dimension);

        void ResetImageSource(int index);

        IntPtr GetImageBuffer(int index);

        void RefreshScreen(int index, Rectangle? dirtyRect);

        Rectangle GetBoundingRectangle();

        bool IsHighDpiStreamingMode();

        void StartTransitionViewWithText(string text);

        void EndTransitionView();

        void SetCtrlAltDelHandler(Action handler);

        void DeleteCtrlAltDelHandler();

        /// <summary>Ends the session if one runs; tells whether the application may quit now.</summary>
        bool Exit();
    }
}
