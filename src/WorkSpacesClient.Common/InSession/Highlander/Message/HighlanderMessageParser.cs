using Newtonsoft.Json;

namespace WorkSpacesClient.Common.InSession.Highlander.Message
{
    /// <summary>
    /// Reads the JSON messages of the WSP option channel.
    /// </summary>
    public class HighlanderMessageParser : IHighlanderMessageParser<HighlanderMessageBase>
    {
        public HighlanderMessageBase Parse(string message)
        {
            return string.IsNullOrWhiteSpace(message) ? null : JsonConvert.DeserializeObject<HighlanderMessageBase>(message);
        }
    }
}
