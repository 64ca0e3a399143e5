using System;
using System.Threading.Tasks;

namespace WorkSpacesClient.Windows.UseCases.Authenticate.WarpDriveAuthentication
{
    public partial class WarpDriveAuthenticationWebViewModel
    {
        /// <summary>Shows the sign-in page at the login address the presenter gave.</summary>
        private Task BeginPage()
        {
            throw new NotImplementedException();
        }
    }
}
