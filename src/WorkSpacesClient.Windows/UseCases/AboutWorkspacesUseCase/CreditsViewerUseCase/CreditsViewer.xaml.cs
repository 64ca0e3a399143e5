/*
 * Hosts a WebView2 control that shows a browser credits page inside a dialog. The view model
 * attaches itself when the data context changes. It then calls InitializeAsync with proxy settings
 * and a data folder, and after that LoadPage, which records the expected URL and navigates to it.
 * The navigation handlers keep only the credits page inside the control. Other http links open in
 * the default browser and their in-control navigation is cancelled. Dispose releases the web
 * control and clears its reference.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;
using WorkSpacesClient.Windows.UI.WebControl;
using ProxySettings = WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker.ProxySettings;

namespace WorkSpacesClient.Windows.UseCases.AboutWorkspacesUseCase.CreditsViewerUseCase;

/// <summary>
/// An webview based credit viewer
/// </summary>
public partial class CreditsViewer : UserControl, ICreditViewer
{
    private string _creditUrl;

    public CreditsViewer()
    {
        InitializeComponent();
    }

    public CreditsViewerViewModel ViewModel => DataContext as CreditsViewerViewModel;

    private void CreditsViewer_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Registers this control as the view model's ICreditViewer, so the view model can later
        // call InitializeAsync, LoadPage and Dispose on it.
        ViewModel.SetView(this);
    }

    public async Task InitializeAsync(ProxySettings proxySettings, string appDataFolder)
    {
        await CreditViewer.InitializeAsync(new ExtendedWebView2Settings("CreditViewer", proxySettings, true, false, false, appDataFolder, false)).ConfigureAwait(true);
    }

    private void CoreWebView2_NewWindowRequested(object sender, NewWindowRequestedEventArgs e)
    {
        var uri = e.Uri?.Trim();
        if (!string.IsNullOrEmpty(uri))
        {
            OpenExternalLink(e.Uri);
        }
    }

    private void CoreWebView2_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
    {
        var uri = e.Uri?.Trim();
        if (!string.IsNullOrEmpty(uri) && !uri.Equals(_creditUrl, StringComparison.OrdinalIgnoreCase))
        {
            uri = uri.EndsWith("/", StringComparison.InvariantCulture) ? uri[..^1] : uri;
            if (!IsCreditUrl(uri))
            {
                OpenExternalLink(uri);
                // Cancelling keeps the control on the credits page while the link opens outside
                // it.
                e.Cancel = true;
            }
        }
    }

    private static void OpenExternalLink(string url)
    {
        // Only URLs beginning with http, which includes https, are handed to the shell. Anything
        // else is logged and ignored.
        if (!url.StartsWith("http", StringComparison.InvariantCultureIgnoreCase) && 
            !url.StartsWith("https", StringComparison.InvariantCultureIgnoreCase))
        {
            Log.Warning($"Invalid url: {url} to open as external link");
            return;
        }
        // Open external link in default browser
        Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
    }

    private static bool IsCreditUrl(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return false;
        }
        return url.Equals("chrome://credits", StringComparison.OrdinalIgnoreCase) ||
               url.Equals("edge://credits", StringComparison.OrdinalIgnoreCase);
    }

    public void LoadPage(string creditUrl)
    {
        _creditUrl = creditUrl;
        // The Uri constructor throws on a null or malformed string before any navigation starts.
        CreditViewer.SetBrowserUrl(new Uri(creditUrl)); // Load ChromeCredit page
    }

    public void Dispose()
    {
        if (CreditViewer != null)
        {
            CreditViewer.Dispose();
            CreditViewer = null;
        }
    }
}
