using Newtonsoft.Json;

namespace WorkSpacesClient.Common.Entity
{
    /// <summary>A message a sign-in page posts to the client through the web view's callback object.</summary>
    public class JSNativeCallbackParam
    {
        [JsonProperty("action")]
        public string Action { get; set; }

        [JsonProperty("data")]
        public string Data { get; set; }

        [JsonProperty("request")]
        public string RequestId { get; set; }
    }
}
