/*
 * Code-behind for the running-mode transition control; it only loads the XAML-defined layout and
 * holds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase
{
    /// <summary>
    /// Interaction logic for SwitchRunningModeTransitionView.xaml
    /// </summary>
    public partial class SwitchRunningModeTransitionView : UserControl
    {
        public SwitchRunningModeTransitionView()
        {
            InitializeComponent();
        }

    }
}
