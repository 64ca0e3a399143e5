/*
 * Code-behind for the health check dialog: each data-context change passes the control to the view
 * model's SetView. InitializeAsync prepares the embedded WebView2 viewer and, for an authenticated
 * user with a non-empty message, renders that message with an optional stylesheet link.
 * hideGridPanels collapses the five check rows.
 */
using System.Net;
using System.Windows;
using System.Windows.Controls;
using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;
using WorkSpacesClient.Windows.UI.WebControl;

namespace WorkSpacesClient.Windows.UseCases.HealthCheckUseCase
{
    /// <summary>The network health dialog: one row per check, and the network telemetry message below.</summary>
    public partial class HealthCheckPopupItem : UserControl, IHealthCheckPopUpItem
    {
        public HealthCheckPopupItem()
        {
            InitializeComponent();
        }

        private HealthCheckViewModel ViewModel => DataContext as HealthCheckViewModel;

        private void HealthCheckPopupItem_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ViewModel?.SetView(this);
        }

        public async Task InitializeAsync(ProxySettings proxySettings, string appDataFolder)
        {
            var settings = new ExtendedWebView2Settings("HealthCheckMessageViewer", proxySettings, false, false, false,
                appDataFolder, false);
            // ConfigureAwait(true) resumes on the UI thread, which the MessageViewer calls below
            // need.
            await MessageViewer.InitializeAsync(settings).ConfigureAwait(true);

            var message = ViewModel?.MessagingDescription;
            // ViewModel cannot be null here: a null ViewModel leaves message null, which fails the
            // first test.
            if (!string.IsNullOrEmpty(message) && ViewModel.IsAuthenticated)
            {
                var css = ViewModel.CssEndpoint;
                // The stylesheet address is HTML-encoded so a quote cannot end the href attribute;
                // for example a"b becomes a&quot;b.
                var head = string.IsNullOrEmpty(css) ? string.Empty : $"<link rel=\"stylesheet\" href=\"{WebUtility.HtmlEncode(css)}\">";
                MessageViewer.NavigateToString($"<html><head>{head}</head><body>{message}</body></html>");
                MessageViewer.Visibility = Visibility.Visible;
            }
        }

        public void hideGridPanels()
        {
            // Dispatcher.Invoke runs the block synchronously on the UI thread, so this can be
            // called from any thread.
            Dispatcher.Invoke(() =>
            {
                InternetPanel.Visibility = Visibility.Collapsed;
                WorkSpacesPanel.Visibility = Visibility.Collapsed;
                TcpPanel.Visibility = Visibility.Collapsed;
                UdpPanel.Visibility = Visibility.Collapsed;
                RoundTripTimePanel.Visibility = Visibility.Collapsed;
            });
        }

        public void Dispose()
        {
            MessageViewer?.Dispose();
        }
    }
}
