/*
 * Disposable embedded browser window that reports and sets its position, closes, and exposes a
 * close message.
 */
using System;
using WorkSpacesClient.Common.Entity;

namespace WorkSpacesClient.Windows.UI
{
    public interface IEmbedBrowserWindow:IDisposable
    {
        string CloseWindowMessage { get; }
        WindowPosition GetPosition();
        void SetPosition(WindowPosition windowPosition);
        void CloseWindow();
    }
}
