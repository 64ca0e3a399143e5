/*
 * Reads password values out of the hosted web page so that only RSA ciphertext is posted back
 * through the host bridge. Each request makes a new 2048-bit RSA key pair and injects script that
 * encrypts the field value in the page with RSA-OAEP and SHA-256 under the public key.
 * DecryptPassword then turns the base64 result into a SecureString with the private key.
 * RetrievePasswordAsync runs a one-shot script and waits up to 3 seconds for
 * OnEncryptedPasswordReturned to deliver ciphertext under a request GUID. GetOnBeforeUnloadScript
 * instead installs a page-unload handler with one pending key and request id, which
 * OnCollectUserNamePasswordReturned checks and then discards.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Utils;
using WorkSpacesClient.Windows.UI.WebControl;

namespace WorkSpacesClient.Windows.UseCases.Authenticate.WarpDriveAuthentication
{
    class WebView2PasswordRetriever : IWebView2PasswordRetriever
    {
        /// <summary>
        /// After 3000 ms RetrievePasswordAsync goes on with whatever has arrived; with no callback
        /// the result is null.
        /// </summary>
        private const int JsCallbackDelayTimeoutInMilliSeconds = 3000;
        /// <summary>
        /// Key size for both the one-shot and the unload key pairs; the page has to be able to
        /// import this key for RSA-OAEP.
        /// </summary>
        private static readonly int RSACryptoKeySize = 2048;

        /// <summary>
        /// Pairs the completion signal with the ciphertext, which the callback stores before it
        /// signals.
        /// </summary>
        private class EncryptedValueTaskCompletion
        {
            public TaskCompletionSource<bool> TaskCompletion { get; set; }
            public string EncryptedValue { get; set; }
        }
        private readonly ExtendedWebView2 _webView2;

        /// <summary>
        /// Private key of the pending unload request, stored as XML in a SecureString. Replaced by
        /// every GetOnBeforeUnloadScript call and cleared after every callback.
        /// </summary>
        private SecureString _collectUserNamePasswordPrivateKey;

        /// <summary>
        /// Keyed by request GUID: RetrievePasswordAsync adds an entry before injecting its script,
        /// OnEncryptedPasswordReturned fills it, and RetrievePasswordAsync removes it after
        /// waiting.
        /// </summary>
        private readonly Dictionary<string, EncryptedValueTaskCompletion> _taskCompletionLookup
            = new Dictionary<string, EncryptedValueTaskCompletion>();
        /// <summary>
        /// Id of the most recently issued unload script; reset after each
        /// OnCollectUserNamePasswordReturned call.
        /// </summary>
        private string _collectUserNamePasswordRequestId = "";

        public WebView2PasswordRetriever(ExtendedWebView2 webView2)
        {
            _webView2 = webView2;
        }

        /// <summary>
        /// Written into the action field of the JSON message that the retrieve script posts back.
        /// </summary>
        public string CallbackMessageActionName => "RetrievePassword";

        public async Task<SecureString> RetrievePasswordAsync(string passwordDomElementId)
        {
            Log.Debug("WebView2PasswordRetriever::RetrievePasswordAsync called");
            System.Security.SecureString? password = null;
            string? publicKeyPem = null;
            SecureString? privateKey;

            try
            {
                string retrievePasswordScript;

                // The private key is kept as XML including its private parameters, and the public
                // key is exported as SubjectPublicKeyInfo PEM, the format the page imports as
                // "spki".
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(RSACryptoKeySize))
                {
                    privateKey = StringUtils.ToSecureString(rsa.ToXmlString(true));
                    publicKeyPem = rsa.ExportSubjectPublicKeyInfoPem();
                }

                // A fresh GUID per call keeps parallel requests in separate lookup entries and
                // lets late callbacks be recognized.
                string requestId = Guid.NewGuid().ToString();
                retrievePasswordScript = GenerateRetrievePasswordScript(requestId, passwordDomElementId, publicKeyPem);
                
                // Adding task completion with requestId
                var encryptedValueTaskCompletion = new EncryptedValueTaskCompletion()
                                                { TaskCompletion = new TaskCompletionSource<bool>(), EncryptedValue = null};
                // The entry is registered before the script runs, so a callback that arrives
                // during ExecuteScriptAsync still finds it.
                _taskCompletionLookup.Add(requestId, encryptedValueTaskCompletion);
                
                await _webView2.ExecuteScriptAsync(retrievePasswordScript).ConfigureAwait(false);
                // WhenAny does not throw on timeout; the code below tells a timeout apart from a
                // reply by whether EncryptedValue was set.
                await Task.WhenAny(encryptedValueTaskCompletion.TaskCompletion.Task,
                    Task.Delay(JsCallbackDelayTimeoutInMilliSeconds)).ConfigureAwait(false);
                
                if (_taskCompletionLookup.ContainsKey(requestId))
                {
                    var taskCompletionEntry = _taskCompletionLookup[requestId];
                    if (taskCompletionEntry.EncryptedValue != null)
                    {
                        // Outer quotes are stripped and backslash escapes undone before base64
                        // decoding; for example "ab\/c=" in quotes becomes ab/c=.
                        var encryptedValue = Regex.Unescape(RemoveEnclosingQuotes(taskCompletionEntry.EncryptedValue));
                        password = DecryptPassword(encryptedValue, ref privateKey);
                    }
                    else
                    {
                        Log.Warning("Returned encrypted value is null in WebView2PasswordRetriever.");
                    }
                    // Removing the entry makes a callback that arrives after the timeout get
                    // logged and ignored.
                    _taskCompletionLookup.Remove(requestId);
                }
                else
                {
                    Log.Warning($"Javascript call with requestId: {requestId} was not found in lookup in WebView2PasswordRetriever.");
                }               
            }
            catch (Exception e)
            {
                Log.Error("WebView2PasswordRetriever RetrievePasswordAsync failed" , e);
                // The exception is logged and rethrown with its stack intact, so callers see the
                // original failure.
                throw;
            }
            
            return password;
        }

        /// <summary>
        /// Decrypts a base64 ciphertext into a SecureString. A non-base64 input or a wrong key
        /// throws, but the finally block still runs.
        /// </summary>
        private SecureString DecryptPassword(string encryptedPassword, ref SecureString privateKey)
        {
            SecureString password = new SecureString();
            byte[]? result = null;
            try
            {
                var encryptedPasswordBytes = Convert.FromBase64String(encryptedPassword);
                
                using (RSA rsa = RSA.Create())
                {
                    // The XML private key is turned back into a managed string only for the
                    // import.
                    rsa.FromXmlString(StringUtils.FromSecureString(privateKey));
                    // OAEP with SHA-256 has to match the RSA-OAEP SHA-256 settings in the injected
                    // scripts, or decryption fails.
                    result = rsa.Decrypt(encryptedPasswordBytes, RSAEncryptionPadding.OaepSHA256);
                }

                // UTF-8 matches the page's TextEncoder, so non-ASCII characters come back the
                // same.
                var decodedChars = Encoding.UTF8.GetChars(result);
                for (var i = 0; i < decodedChars.Length; ++i)
                {
                    password.AppendChar(decodedChars[i]);
                }

                // The plaintext char buffer is zeroed once its characters have been copied into
                // the SecureString.
                Array.Clear(decodedChars);
            }
            finally
            {
                if (result != null)
                {
                    // The decrypted bytes are zeroed even when a later step threw.
                    Array.Clear(result);
                }

                Log.Debug("GC.Collect with LOH.CompactOnce after Decrypt");
                // The large object heap is compacted once during the forced collection that
                // follows, and the setting then reverts to default.
                GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
                GC.Collect();
                GC.WaitForFullGCComplete();
            }
            return password;
        }

        public void OnEncryptedPasswordReturned(string requestCallId, string encryptedValue)
        {
            Log.Debug($"OnEntryptedPasswordReturned called with encryptedValue.Length: {encryptedValue?.Length ?? 0}");
            // An unknown id, for example one whose request already timed out and was removed, is
            // logged and dropped.
            if (!_taskCompletionLookup.ContainsKey(requestCallId))
            {
                Log.Error($"TaskCompletionSource with requestId: {requestCallId} not found in WebView2PasswordRetriever");
                return;
            }

            // Store returned encrypted value in lookup and and set TrySetTryResult for callback. 
            var encValueTaskCompletion = _taskCompletionLookup[requestCallId];
            var taskCompletionSource = encValueTaskCompletion.TaskCompletion;
            if (taskCompletionSource == null)
            {
                Log.Error($"TaskCompletionSource for requestId: {requestCallId} is null in WebView2PasswordRetriever");
            }
            

            // The value is stored before signaling so the waiting call sees it when it wakes. A
            // repeated callback for the same id still overwrites the value; TrySetResult then
            // returns false and this is only logged.
            encValueTaskCompletion.EncryptedValue = encryptedValue;
            if (!taskCompletionSource.TrySetResult(true))
            {
                Log.Error($"Set TaskCompletionSource for requestId: {requestCallId} when encrypted value is returned failed in WebView2PasswordRetriever");
            }
        }
        
        private string RemoveEnclosingQuotes(string text)
        {
            // Example: a quoted value with surrounding spaces loses the spaces and both quotes.
            // Unquoted text, including a single quote character, is returned as given without
            // trimming, and null stays null.
            string outputText = (text ?? "").Trim();
            if (outputText.StartsWith("\"", StringComparison.InvariantCulture) &&
                outputText.EndsWith("\"", StringComparison.InvariantCulture) && outputText.Length > 1)
            {
                outputText = outputText.Remove(0, 1);
                var lastIndex = outputText.LastIndexOf('"');
                return outputText.Remove(lastIndex, 1);
            }

            return text;
        }

        private string GenerateRetrievePasswordScript(string requestId, string passwordElementId, string publicKeyPem)
        {
            // The PEM is passed base64-encoded so its line breaks and dashes cannot break the
            // single-quoted script literal; the page decodes it with atob.
            var base64PemPublicKey = Convert.ToBase64String(Encoding.UTF8.GetBytes(publicKeyPem));
            
            // A missing element is encrypted as an empty string. If hostObjects is unavailable
            // nothing is posted back, and the C# side reaches its timeout.
            var script = $@"(async function (elementId, pemBase64) {{
    console.log('retrieve encrypted password script called');

    const bufferToBase64 = (arrayBuffer) => {{
        return window.btoa(String.fromCharCode(...new Uint8Array(arrayBuffer)));
    }}

    const base64ToBuffer = (base64) => {{
        const binary_string = window.atob(base64);
	    const len = binary_string.length;
	    let bytes = new Uint8Array(len);
	    for (let i = 0; i < len; i++) {{
	        bytes[i] = binary_string.charCodeAt(i);
        }}
        return bytes.buffer;
    }}

    const importRsaKey = async (pem) => {{
        const pemTrimmed = pem.replace(/(\r\n|\n|\r)/gm, '');
        const pemHeader = ""-----BEGIN PUBLIC KEY-----"";
        const pemFooter = ""-----END PUBLIC KEY-----"";
        const pemContents = pemTrimmed.substring(pemHeader.length, pemTrimmed.length - pemFooter.length);
        const keyBuffer = base64ToBuffer(pemContents);
        var importedKey = await window.crypto.subtle.importKey(""spki"", keyBuffer, {{ name: ""RSA-OAEP"", hash: ""SHA-256"" }}, true, [""encrypt""]);
        return importedKey;
    }}

    const rsaEncrypt = async (pem, dataBytes) => {{
        const pub = await importRsaKey(pem);
        var encryptedData = await window.crypto.subtle.encrypt({{ name: ""RSA-OAEP"", hash: {{ name: 'SHA-256' }} }}, pub, dataBytes);
        var encodedData = bufferToBase64(encryptedData);
        return encodedData;
    }}

    let domElm = document.getElementById(elementId);
    const elmValue = domElm  ? domElm.value : '';
    const valueBytes = (new TextEncoder()).encode(elmValue, 'utf-8');
    const pem = window.atob(pemBase64);
    const cipherText = await rsaEncrypt(pem, valueBytes);

    if (window.chrome.webview && window.chrome.webview.hostObjects) {{
        let msg = '{{ ""action"": ""{CallbackMessageActionName}"", ""data"": ""' + cipherText  + '"", ""request"": ""{requestId}"" }}'
        window.chrome.webview.hostObjects.JsCallbackObject.PostMessage(msg);
        console.log('Webview2 HostObjects PostMessage called');
    }} else {{
        console.log('Webview2 hostObjects NOT found!');
    }}
}})('{passwordElementId}', '{base64PemPublicKey}')";

            return script;
        }

        /// <summary>
        /// Each call replaces the pending key and request id, so only the callback from the most
        /// recently generated script can be decrypted.
        /// </summary>
        public string GetOnBeforeUnloadScript()
        {
            string publicKeyPem = null;
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(RSACryptoKeySize))
            {
                _collectUserNamePasswordPrivateKey = StringUtils.ToSecureString(rsa.ToXmlString(true));
                publicKeyPem = rsa.ExportSubjectPublicKeyInfoPem();
            }

            // Store in memory (Local variable) - to avoid security problem even storing randomly
            // generated on in memory
            var requestId = Guid.NewGuid().ToString();
            _collectUserNamePasswordRequestId = requestId;
            
            // The action name is the enum member's name from ToString.
            return GenerateOnBeforeUnloadCallback(WorkSpacesClient.Common.Constants.JavascriptInjector.JSCallbackAction.CollectUsernamePassword.ToString(), requestId, publicKeyPem);
        }

        public SecureString OnCollectUserNamePasswordReturned(string requestId, string encryptedPassword)
        {
            Log.Debug($"OnCollectUsernamePasswordReturned called with encryptedValue.Length: {encryptedPassword?.Length ?? 0}");
            SecureString password = null;
            try
            {
                // See if the lastRequestId is matched, otherwise drop and log error
                if (requestId != _collectUserNamePasswordRequestId)
                {
                    Log.Error($"OnCollectUsernamePasswordReturned Error, sent requestId: {requestId} does not match with lastRequestId: {_collectUserNamePasswordRequestId} ");
                    return null;
                }

                if (_collectUserNamePasswordPrivateKey != null)
                {
                    password = DecryptPassword(encryptedPassword, ref _collectUserNamePasswordPrivateKey);
                }
                else
                {
                    Log.Error("OnCollectUsernamePasswordReturned Error! PrivateKey is null");
                    return null;
                }
            }
            finally
            {
                // Runs on every path, so each pending key is used for at most one decryption
                // attempt.
                _collectUserNamePasswordPrivateKey = null;
                _collectUserNamePasswordRequestId = "";
            }
            
            return password;
        }

        /// <summary>
        /// The installed window.onbeforeunload handler acts only when the page URL contains a fixed
        /// substring. It then reads the wdc_username and wdc_password fields, escapes the username,
        /// encrypts only the password and sends both with the request id through callNative, which
        /// the page has to provide.
        /// </summary>
        private string GenerateOnBeforeUnloadCallback(string actionName, string requestId, string publicKeyPem)
        {
            var base64PemPublicKey = Convert.ToBase64String(Encoding.UTF8.GetBytes(publicKeyPem));

            var script = $@"
console.log('onbeforeunload callback injected in DOM');
window.onbeforeunload = async function() {{

    const bufferToBase64 = (arrayBuffer) => {{
        return window.btoa(String.fromCharCode(...new Uint8Array(arrayBuffer)));
    }}

    const base64ToBuffer = (base64) => {{
        const binary_string = window.atob(base64);
	    const len = binary_string.length;
	    let bytes = new Uint8Array(len);
	    for (let i = 0; i < len; i++) {{
	        bytes[i] = binary_string.charCodeAt(i);
        }}
        return bytes.buffer;
    }}

    const importRsaKey = async (pem) => {{
        const pemTrimmed = pem.replace(/(\r\n|\n|\r)/gm, '');
        const pemHeader = ""-----BEGIN PUBLIC KEY-----"";
        const pemFooter = ""-----END PUBLIC KEY-----"";
        const pemContents = pemTrimmed.substring(pemHeader.length, pemTrimmed.length - pemFooter.length);
        const keyBuffer = base64ToBuffer(pemContents);
        var importedKey = await window.crypto.subtle.importKey(""spki"", keyBuffer, {{ name: ""RSA-OAEP"", hash: ""SHA-256"" }}, true, [""encrypt""]);
        return importedKey;
    }}

    const rsaEncrypt = async (pem, dataBytes) => {{
        const pub = await importRsaKey(pem);
        var encryptedData = await window.crypto.subtle.encrypt({{ name: ""RSA-OAEP"", hash: {{ name: 'SHA-256' }} }}, pub, dataBytes);
        var encodedData = bufferToBase64(encryptedData);
        return encodedData;
    }}

    var ref = window.location.href;
    if (ref.includes('awsapps')) {{
        var username_element = document.getElementById('wdc_username');
        var password_element = document.getElementById('wdc_password');
        var username = '';
        var password = '';
        if (username_element) username = escape(username_element.value);
        if (password_element) password = password_element.value;

        const valueBytes = (new TextEncoder()).encode(password, 'utf-8');
        const pem = window.atob('{base64PemPublicKey}');
        const encryptedPassword = await rsaEncrypt(pem, valueBytes);

        var actionData = '{{ username: \'' + username + '\', password: \'' + encryptedPassword + '\' }}';
        callNative('{{ action: ""{actionName}"", data: ""' + actionData + '"", request: ""{requestId}""  }}');
        console.log('onbeforeunload callback executed');
    }};
    return true;
}}";

            return script;
        }
    }
}
