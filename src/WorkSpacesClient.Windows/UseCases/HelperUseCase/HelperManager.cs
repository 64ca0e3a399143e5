using System.Diagnostics;
using System.IO;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Windows.UseCases.HelperUseCase
{
    /// <summary>Starts the client's helper processes that ship beside it.</summary>
    public class HelperManager : IHelperManager
    {
        private const string UpdateHelperFileName = "WorkSpacesUpdateHelper.exe";

        /// <summary>Starts the update helper, which reads the registration files in the Data folder.</summary>
        public void StartUpdateHelper()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, UpdateHelperFileName);
            if (!File.Exists(path))
            {
                Log.Warning("Update helper {0} not found", path);
                return;
            }
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = false });
        }
    }
}
