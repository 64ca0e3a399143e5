/*
 * Code-behind for the rebuild dialog that only loads its XAML.
 */
using System.Windows.Controls;

namespace WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.RebuildUseCase;
public partial class RebuildView : UserControl
{
    public RebuildView()
    {
        InitializeComponent();
    }
}
