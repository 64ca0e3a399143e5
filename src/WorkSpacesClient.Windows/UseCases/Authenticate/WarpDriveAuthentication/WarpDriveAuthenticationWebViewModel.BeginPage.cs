/*
 * Points the sign-in view at the stored login address after hiding the error page and raising the
 * loading flag; with no view attached it only logs a warning and completes.
 */
using System;
using System.Threading.Tasks;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Windows.UseCases.Authenticate.WarpDriveAuthentication
{
    public partial class WarpDriveAuthenticationWebViewModel
    {
        /// <summary>Shows the sign-in page at the login address the presenter gave.</summary>
        private Task BeginPage()
        {
            if (_view == null)
            {
                Log.Warning("No sign-in view to load {0} into", _loginUri);
                return Task.CompletedTask;
            }

            ShowErrorPage = false;
            LoadingWarpDrive = true;
            _view.SetBrowserUrl(_loginUri);
            return Task.CompletedTask;
        }
    }
}
