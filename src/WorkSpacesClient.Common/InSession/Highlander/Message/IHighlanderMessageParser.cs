/*
 * Turns one raw message string into a message of type T.
 */
namespace WorkSpacesClient.Common.InSession.Highlander.Message
{
    public interface IHighlanderMessageParser<out T> where T : HighlanderMessageBase
    {
        T Parse(string message);
    }
}
