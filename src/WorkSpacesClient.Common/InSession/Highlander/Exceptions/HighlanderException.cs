namespace WorkSpacesClient.Common.InSession.Highlander.Exceptions
{
    /// <summary>
    /// A failure reported by the WSP (Highlander) client SDK.
    /// </summary>
    public class HighlanderException : Exception
    {
        public int ErrorCode { get; }

        public HighlanderException(int errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}
