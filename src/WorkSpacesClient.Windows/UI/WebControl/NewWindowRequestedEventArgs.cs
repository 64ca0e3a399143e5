using System;

namespace WorkSpacesClient.Windows.UI.WebControl
{
    /// <summary>A page asked to open an address in a new window.</summary>
    public class NewWindowRequestedEventArgs : EventArgs
    {
        public NewWindowRequestedEventArgs(string uri, bool isUserInitiated)
        {
            Uri = uri;
            IsUserInitiated = isUserInitiated;
        }

        public string Uri { get; }

        public bool IsUserInitiated { get; }
    }
}
