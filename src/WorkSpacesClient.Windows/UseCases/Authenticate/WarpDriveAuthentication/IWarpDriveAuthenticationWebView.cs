/*
 * Disposable browser-view contract for a sign-in page. It covers initialization with proxy
 * settings, an app data folder and an optional cookie wipe, then navigation, page HTML and script
 * evaluation. It also covers remember-me and legal-text UI setup, a JavaScript callback and
 * cookies. Finally, it exposes the user-chosen client certificate and the window's position and
 * layer state.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;
using WorkSpacesClient.Windows.ipc.model;

namespace WorkSpacesClient.Windows.UseCases.Authenticate.WarpDriveAuthentication
{
    public interface IWarpDriveAuthenticationWebView : IDisposable
    {
        string JsNativeCallFunction { get; }

        Task InitializeAsync(ProxySettings proxySettings, string appDataFolder,
            bool deleteAllCookiesWhenInitialize);

        void SetBrowserUrl(Uri url);
        Task<string> GetBrowserHtml();
        void SetRememberMeOnUi(bool adminEnabled, bool userEnabled);
        void SetLegalText(string legalBannerDescription, bool isCoBranded, string assetsDirectoryUrl);
        Task<string> EvaluateJavaScriptAsync(string js);
        /// <summary>
        /// Password comes back as a SecureString, read from the DOM element with the given ID.
        /// </summary>
        Task<SecureString> RetrievePasswordAsync(string passwordDomElementId);
        string GetOnBeforeUnloadScript();
        /// <summary>
        /// Turns an encrypted password returned for a request ID into a SecureString.
        /// </summary>
        SecureString OnCollectUserNamePasswordReturned(string requestId, string encryptedPassword);
        void SetupJSCallback(Action<string> callback);
        Task<IEnumerable<Cookie>> GetCookies(Uri url);
        void DeleteAllCookies();
        X509Certificate2 GetUserSelectedCertificate();
        Point GetWindowPosition();
        WindowZLayerState GetWindowState();
    }
}
