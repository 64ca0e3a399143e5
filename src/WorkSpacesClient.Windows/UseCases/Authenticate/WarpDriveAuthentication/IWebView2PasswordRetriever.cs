/*
 * Contract for getting a password out of a web page as a SecureString, either by DOM element ID or
 * from encrypted values tied to a request ID.
 */
using System.Security;
using System.Threading.Tasks;

namespace WorkSpacesClient.Windows.UseCases.Authenticate.WarpDriveAuthentication
{
    public interface IWebView2PasswordRetriever
    {
        string CallbackMessageActionName { get; }
        Task<SecureString> RetrievePasswordAsync(string passwordDomElementId);
        void OnEncryptedPasswordReturned(string requestCallId, string encryptedValue);
        string GetOnBeforeUnloadScript();
        SecureString OnCollectUserNamePasswordReturned(string requestId, string encryptedPassword);
    }
}
