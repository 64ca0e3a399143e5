/*
 * Contract for a WebView2 wrapper. It covers install and core-initialization checks, async setup
 * from settings, navigation, page HTML and script evaluation, and a JavaScript-to-native callback.
 * It also covers reading and deleting cookies and events for certificate choice, permission
 * requests and new windows.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;

namespace WorkSpacesClient.Windows.UI.WebControl
{
    public interface IExtendedWebView2
    {
        event EventHandler<CertificateSelectedEventArgs> CertificateSelected;
        bool IsInstalled { get; }
        bool IsWebViewCoreInitialized { get; }
        string JsNativeCallFunction { get; }

        Task InitializeAsync(ExtendedWebView2Settings settings);
        void SetBrowserUrl(Uri uri);
        Task<string> GetBrowserHtml();
        Task<string> EvaluateJavaScriptAsync(string js);
        void SetupJavaScriptCallback(Action<string> callback);
        Task<IEnumerable<Cookie>> GetCookies(Uri uri);
        void DeleteAllCookies();
        event EventHandler<CoreWebView2PermissionRequestedEventArgs> PermissionRequested;
        event EventHandler<NewWindowRequestedEventArgs> NewWindowRequested;
    }
}
