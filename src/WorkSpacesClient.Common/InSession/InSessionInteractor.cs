namespace WorkSpacesClient.Common.InSession
{
    /// <summary>The in-session use case's interactor, handed to the window manager.</summary>
    public class InSessionInteractor
    {
    }
}
