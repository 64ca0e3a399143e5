namespace WorkSpacesClient.Common.InSession.Highlander.Message
{
    /// <summary>
    /// A message the WSP host sends over the option channel.
    /// </summary>
    public class HighlanderMessageBase
    {
        public string MessageType { get; set; }

        /// <summary>Policy name to value, in a policy message.</summary>
        public Dictionary<string, int> Policies { get; set; }
    }
}
