/*
 * Hosts the single sign-on page and blocks F5 and several Ctrl shortcuts in the page's viewer.
 * Whenever the data context changes, the view registers itself with its view model, which can then
 * bring the window forward and dispose the view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Services.Metrics;
using WorkSpacesClient.Windows.UI;

namespace WorkSpacesClient.Windows.UseCases.Authenticate.SSOAuthentication;

public partial class SSOAuthenticationView : UserControl, SSOAuthenticationView.ISSOAuthenticationView
{
    public SSOAuthenticationView()
    {
        InitializeComponent();
    }

    private void SSOViewerPreviewKeyDownHandler(object sender, KeyEventArgs e)
    {
        // F5, and Ctrl with L, P, plus or minus (main keyboard or keypad), are marked handled in
        // the preview phase, so these presses never reach the viewer.
        if (e.Key == Key.F5 || (CtrlKeyPressed(e) && (e.Key == Key.L || e.Key == Key.P || e.Key == Key.Add || e.Key == Key.OemPlus || e.Key == Key.Subtract || e.Key == Key.OemMinus)))
        {
            e.Handled = true;
        }
    }

    private bool CtrlKeyPressed(KeyEventArgs e)
    {
        return e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl);
    }

    public SSOAuthenticationViewModel ViewModel => DataContext as SSOAuthenticationViewModel;

    private void SSOAuthenticationView_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        ViewModel?.SetView(this);
    }

    void IDisposable.Dispose()
    {
    }
    public void BringToFront()
    {
        try
        {
            var window = Window.GetWindow(this);
            window.WindowState = WindowState.Normal;
            window.Activate();
            // Switching Topmost on and then off raises the window above others without leaving it
            // pinned; a window that is already topmost is left as it is.
            if (window.Topmost) return;
            window.Topmost = true;
            window.Topmost = false;
        }
        catch (Exception ex)
        {
            Metric.Emit(Operation.SSOBringToFrontException);
            Log.Error($"Failed to bring SSO auth view to front. {ex}");
        }
    }
    
    
    public interface ISSOAuthenticationView : IDisposable
    {
        void BringToFront();
    }
}
