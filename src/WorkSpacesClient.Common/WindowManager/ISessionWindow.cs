using System.Drawing;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Protocol;

namespace WorkSpacesClient.Common.WindowManager
{
    /// <summary>One window that shows a screen of the workspace.</summary>
    public interface ISessionWindow
    {
        /// <summary>The part of the workspace desktop this window shows, in workspace pixels.</summary>
        Rectangle AgentPerceivedDimension { get; set; }

        /// <summary>The window's drawing area in screen pixels, whether it is on the primary screen, and its DPI scale.</summary>
        Topology GetTopology();

        void SetPosition(WindowPosition windowPosition);

        /// <summary>Borderless with the overlay menu, or back to the bounds and state it had before.</summary>
        void SetFullScreen(bool fullScreen);

        /// <summary>Closes the window for the window manager (a user's close asks for a disconnect instead).</summary>
        void CloseWindow();

        void UpdateViewSize(Rectangle viewSize);

        void ResetImageSource();

        IntPtr GetImageBuffer();

        void RefreshScreen(Rectangle? dirtyRect);

        void BeginReconnect();

        void EndReconnect();

        void StartTransitionView(string text);

        void EndTransitionView();
    }
}
