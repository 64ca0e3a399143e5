using System.Drawing;

namespace WorkSpacesClient.Common.WindowManager
{
    /// <summary>One window that shows a screen of the workspace.</summary>
    public interface ISessionWindow
    {
        /// <summary>The part of the workspace desktop this window shows, in workspace pixels.</summary>
        Rectangle AgentPerceivedDimension { get; set; }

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
