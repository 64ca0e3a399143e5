using System;
using System.Security.Cryptography.X509Certificates;

namespace WorkSpacesClient.Windows.UI.WebControl
{
    /// <summary>The client certificate the user picked for a page that asked for one.</summary>
    public class CertificateSelectedEventArgs : EventArgs
    {
        public CertificateSelectedEventArgs(X509Certificate2 x509Certificate2)
        {
            X509Certificate2 = x509Certificate2;
        }

        public X509Certificate2 X509Certificate2 { get; }
    }
}
