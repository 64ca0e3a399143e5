/*
 * Declares what the WarpDrive presenter needs from its web view. Before loading, the presenter
 * sets the proxy, initializes the view, registers the script callback and shows the remember-me
 * state and branding. When the sign-in succeeds, it deletes cookies or counts them, reads the user
 * name by script, and reads the password and the smart card certificate.
 */
using System.Net;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;
using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;

namespace WorkSpacesClient.Common.UseCases.Authenticate.WarpDriveAuthentication
{
    /// <summary>The WarpDrive sign-in page: a web view on the directory's sign-in pages.</summary>
    public interface IWarpDriveAuthenticationPresenterOutput : IPresenterOutputBase
    {
        string JSNativeCallFunction { get; }

        IEnumerable<Cookie> Cookies { get; }

        /// <summary>
        /// The presenter passes true unless the kept sign-in is in effect, so stored cookies are
        /// wiped at start.
        /// </summary>
        Task InitializeAsync(bool deleteAllCookiesWhenInitialize);

        void LoadUrl(string loginUrl);

        Task<string> EvaluateJavaScriptAsync(string js);

        /// <summary>
        /// The presenter passes the id of the page's password field and sends the result to the
        /// broker.
        /// </summary>
        Task<SecureString> RetrievePasswordAsync(string passwordDomElementId);

        string GetOnBeforeUnloadScript();

        SecureString OnCollectUserNamePasswordReturned(string requestId, string encryptedPassword);

        Task<string> RetrievePageContentAsync();

        /// <summary>Receives the messages the sign-in page posts through the web view's callback object.</summary>
        void SetupJSCallback(Action<string> callback);

        void UncloakPage();

        void AuthFailed(string errorMessage);

        void SetRememberMeOnUi(bool adminEnabled, bool userEnabled);

        void SetCobrandingAssets(PlatformWsAssetsDto platformWsAssets, ClientBrandingDto cobrandingDto, string assetsDirectoryUrl);

        /// <summary>
        /// This can be called from a thread-pool continuation when the page has not loaded in time.
        /// </summary>
        void ShowTimeOutError();

        void LanguageChanged(object sender, EventArgs args);

        void DeleteCookies();

        /// <summary>
        /// The presenter sends this certificate's raw bytes, and passes null when this returns
        /// null.
        /// </summary>
        X509Certificate2 RetrieveSmartCardCert();

        /// <summary>
        /// The presenter calls this before InitializeAsync.
        /// </summary>
        void SetProxy(ProxySettings proxySettings);

        void ShowConnectionAliasRegion(string regionName);

        void SetClientUpdateBannerVisibility(bool isClientUpdateBannerVisible);
    }
}
