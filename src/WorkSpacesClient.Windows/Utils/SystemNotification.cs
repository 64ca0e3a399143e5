/*
 * Shows a one-off balloon tip from a temporary notification-area icon. Each call creates a new
 * NotifyIcon and disposes it when the balloon is closed or clicked. Any exception is logged as a
 * warning instead of being thrown.
 */
using System.Drawing;
using System.Windows.Forms;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Windows.Utils
{
    /// <summary>Windows notifications (a balloon of the notification area) shown outside the client's windows.</summary>
    public class SystemNotification
    {
        private const int DisplayTimeMs = 10000;

        public void ShowIdleTimeoutToastContentNotification(string title, string message)
        {
            try
            {
                var notifyIcon = new NotifyIcon
                {
                    Icon = SystemIcons.Information,
                    Visible = true
                };
                notifyIcon.BalloonTipClosed += (s, e) => notifyIcon.Dispose();
                notifyIcon.BalloonTipClicked += (s, e) => notifyIcon.Dispose();
                // The 10-second timeout is only a hint; current Windows versions apply the
                // system's own notification duration.
                notifyIcon.ShowBalloonTip(DisplayTimeMs, title, message, ToolTipIcon.Warning);
            }
            catch (Exception e)
            {
                Log.Warning("Unable to show the idle timeout notification: {0}", e.Message);
            }
        }
    }
}
