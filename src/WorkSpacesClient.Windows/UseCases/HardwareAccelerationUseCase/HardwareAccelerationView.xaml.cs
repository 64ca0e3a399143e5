/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace WorkSpacesClient.Windows.UseCases.HardwareAccelerationUseCase
{
    /// <summary>
    /// Interaction logic for HardwareAccelerationView.xaml
    /// </summary>
    public partial class HardwareAccelerationView : UserControl
    {
        public HardwareAccelerationView()
        {
            InitializeComponent();
        }
    }
}
