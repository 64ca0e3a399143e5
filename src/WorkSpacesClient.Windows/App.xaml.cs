using System.Windows;

namespace WorkSpacesClient.Windows
{
    /// <summary>The program's entry point.</summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            throw new NotImplementedException();
        }
    }
}
