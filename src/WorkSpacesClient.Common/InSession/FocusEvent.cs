namespace WorkSpacesClient.Common.InSession
{
    /// <summary>Raised when a session window gains or loses the keyboard focus.</summary>
    public class FocusEvent
    {
        public event EventHandler<bool> FocusChanged;

        public bool HasFocus { get; private set; }

        public void RaiseFocusChanged(bool hasFocus)
        {
            HasFocus = hasFocus;
            FocusChanged?.Invoke(this, hasFocus);
        }
    }
}
