/*
 * Code-behind for the proxy settings control; its constructor only builds the control from its
 * markup.
 */
using System.Windows.Controls;

namespace WorkSpacesClient.Windows.UseCases.ProxyUseCase
{
    public partial class ProxyView : UserControl
    {
        public ProxyView()
        {
            InitializeComponent();
        }
    }
}
