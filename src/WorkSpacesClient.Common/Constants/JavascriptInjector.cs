using Newtonsoft.Json;
using WorkSpacesClient.Common.Entity;

namespace WorkSpacesClient.Common.Constants
{
    /// <summary>Scripts the client runs in its web views, and the messages those pages post back.</summary>
    public static class JavascriptInjector
    {
        public enum JSCallbackAction
        {
            launchBrowser,
            CollectUsernamePassword
        }

        public const string RetrievePageContent = "document.documentElement.outerHTML";

        public static string BuildJsonMsg(string action, string data)
        {
            return JsonConvert.SerializeObject(new JSNativeCallbackParam { Action = action, Data = data });
        }
    }
}
