/*
 * Backs the workspace information dialog. A presenter pushes a WorkspaceInfoDto into
 * SetWorkspaceInfo, which copies its fields into bindable properties and picks a status text
 * color, a type label and a protocol label. For WSP workspaces only, it also fills the network
 * health line. UpdateNetworkStatus formats a localized message from the health-check result,
 * Region and round-trip time, appends a global-gateway note when needed, and swaps the spinner for
 * a result icon on the UI thread. Commands close the dialog or pass a clicked link to
 * WindowsDevice.ExecuteUrl.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.WorkspaceInfoUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.Windows.UI;
using WorkSpacesClient.WindowsCommon.Infrastructure;
using WorkSpacesClient.Common.UseCases.HealthCheckUseCase;
using System.Security;
using WorkSpacesClient.Common.Entity;

namespace WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.WorkspaceInfoUseCase
{ 
    /// <summary>
    /// Dialog view model that implements the presenter's output interface, so the presenter drives
    /// it through SetWorkspaceInfo, ShowErrorWithoutRetry and Close.
    /// </summary>
    internal class WorkspaceInfoViewModel : DialogViewModelBase<IWorkspaceInfoPresenterInput>, IWorkspaceInfoPresenterOutput
    {
        /// <summary>
        /// Localized format strings for the network line. The success, warning and failure strings
        /// are formatted with Region and round-trip time, the in-progress and unavailable strings
        /// with Region only.
        /// </summary>
        private readonly string HealthCheckInProgressString = LocalizedStrings.CONNECTION_IN_PROGRESS_ROUND_TRIP_TIME;
        private readonly string HealthCheckFailureString = LocalizedStrings.NO_CONNECTION_ROUND_TRIP_TIME;
        private readonly string HealthCheckSuccessString = LocalizedStrings.CONNECTION_SUCCESS_ROUND_TRIP_TIME;
        private readonly string HealthCheckUnavailableString = LocalizedStrings.CONNECTION_UNAVAILABLE_ROUND_TRIP_TIME;
        private readonly string HealthCheckWarningString = LocalizedStrings.NO_CONNECTION_WARNING_ROUND_TRIP_TIME;
        /// <summary>
        /// Starts as the animated spinner, resolved relative to the application. SetWorkspaceInfo
        /// replaces it only for WSP workspaces, through UpdateNetworkStatus.
        /// </summary>
        private BitmapImage _networkCheckIcon = new BitmapImage(new Uri("Assets/icon/ias-spinner.gif", UriKind.Relative));
        /// <summary>
        /// In-progress text shown until a health-check result arrives.
        /// </summary>
        private string _networkCheckString = LocalizedStrings.CONNECTION_IN_PROGRESS_NETWORK;

        private string _username;
        private string _regCode;
        private string _region;
        private string _workspaceName;
        private string _id;
        private string _computeType;
        private string _status;
        private string _statusTextColor;
        private string _ip;
        private bool _showWSPItems;
        private string _sessionIds;
        private string _protocol;
        private string _bellatiaTermUrl;
        private string _typeLabel;

        public override string DialogTitle => LocalizedStrings.WORKSPACE_INFO;
        /// <summary>
        /// Each read of this property builds a new RelayCommand; every instance calls Close.
        /// </summary>
        public RelayCommand CloseClickCommand => new RelayCommand(Close);

        public string Username
        {
            get { return _username; }
            set { SetProperty(ref _username, value); }
        }

        public string RegCode
        {
            get { return _regCode; }
            set { SetProperty(ref _regCode, value); }
        }

        public string Region
        {
            get { return _region; }
            set { SetProperty(ref _region, value); }
        }

        public string WorkspaceName
        {
            get { return _workspaceName; }
            set { SetProperty(ref _workspaceName, value); }
        }

        public string Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        public string ComputeType
        {
            get { return _computeType; }
            set { SetProperty(ref _computeType, value); }
        }

        public string Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        public string StatusTextColor
        {
            get { return _statusTextColor; }
            set { SetProperty(ref _statusTextColor, value); }
        }

        public string Ip
        {
            get { return _ip; }
            set { SetProperty(ref _ip, value); }
        }

        public bool ShowWSPItems
        {
            get { return _showWSPItems; }
            set { SetProperty(ref _showWSPItems, value); }
        }

        public string SessionIds
        {
            get { return _sessionIds; }
            set { SetProperty(ref _sessionIds, value); }
        }

        public string Protocol
        {
            get { return _protocol; }
            set { SetProperty(ref _protocol, value); }
        }

        public string BellatiaTermUrl
        {
            get { return _bellatiaTermUrl; }
            set { SetProperty(ref _bellatiaTermUrl, value); }
        }

        public string TypeLabel
        {
            get { return _typeLabel; }
            set { SetProperty(ref _typeLabel, value); }
        }

        /// <summary>
        /// Like CloseClickCommand, a new command instance is created on every read; the bound
        /// command parameter is the URL to open.
        /// </summary>
        public ICommand LinkClickedCommand => new RelayCommand<string>(OnLinkClicked);

        public BitmapImage NetworkCheckIcon
        {
            get { return _networkCheckIcon; }
            set { SetProperty(ref _networkCheckIcon, value); }
        }

        public string NetworkCheckString
        {
            get { return _networkCheckString; }
            set { SetProperty(ref _networkCheckString, value); }
        }

        #region Constructor

        public WorkspaceInfoViewModel()
        {
        }
        #endregion

        #region Presenter Output
        /// <summary>
        /// Shows a modal error box with only an OK button and closes the dialog once the box
        /// returns OK; there is no retry path.
        /// </summary>
        public void ShowErrorWithoutRetry(string localizedMessage)
        {
            if (MessageBox.Show(localizedMessage, null, MessageBoxButton.OK, MessageBoxImage.Error) == MessageBoxResult.OK)
            {
                Close();
            }
        }

        public void Close()
        {
            CloseDialog();
        }

        #endregion

        public void OnLinkClicked(string url)
        {
           WindowsDevice.ExecuteUrl(url);
        }

        /// <summary>
        /// Compares the raw resource type string with the enum name of WORKSPACE_POOL; any other
        /// value, including null, selects the workspace-name label.
        /// </summary>
        public void SetTypeLabel(string resourceType)
        {
            if (resourceType == Common.Entity.ResourceType.WORKSPACE_POOL.ToString())
            {
                TypeLabel = LocalizedStrings.POOLS_INFO_ID;
            }
            else
            {
                TypeLabel = LocalizedStrings.WS_INFO_WORKSPACE_NAME;
            }
        }

        /// <summary>
        /// Region is assigned before UpdateNetworkStatus runs at the end. This order matters
        /// because the network message is formatted from the Region property, not from the DTO.
        /// </summary>
        public void SetWorkspaceInfo(WorkspaceInfoDto wsInfoDto)
        {
            Username = wsInfoDto.Username;
            RegCode = wsInfoDto.RegCode;
            Region = wsInfoDto.Region;
            WorkspaceName = wsInfoDto.WorkspaceName;
            Id = wsInfoDto.WorkspaceId;
            ComputeType = wsInfoDto.ComputeType;
            Status = wsInfoDto.Status;
            Ip = wsInfoDto.Ip;
            SetTypeLabel(wsInfoDto.ResourceType);
        

            // Colors are ARGB hex strings consumed by the view binding; any StatusColor other than
            // Error or Success falls back to the dark default.
            switch (wsInfoDto.StatusColor)
            {
                case StatusColor.Error:
                    StatusTextColor = "#FFD13212"; // orange
                    break;
                case StatusColor.Success:
                    StatusTextColor = "#FF008700"; // green
                    break;
                default:
                    StatusTextColor = "#FF16191F"; // black
                    break;
            }


            // The WSP check drives both the protocol label and whether the network status update
            // below runs.
            ShowWSPItems = wsInfoDto.protocol == Protocols.WSP;
            // Builds the label by appending protocolInfo to the protocol name. For example, WSP
            // with protocolInfo " 2.0" yields "DCV 2.0", and any other protocol yields "PCoIP"
            // plus the same suffix.
            Protocol = (ShowWSPItems ? "DCV" : "PCoIP") + wsInfoDto.protocolInfo;
            BellatiaTermUrl = wsInfoDto.BellatiaTermsUrl;
            // Session IDs are shown one per line.
            SessionIds = String.Join("\n", wsInfoDto.SessionIds);
            // For non-WSP workspaces the network line keeps its initial in-progress text and
            // spinner.
            if (ShowWSPItems)
                UpdateNetworkStatus(wsInfoDto.HealthCheckStatus, wsInfoDto.RoundTripTime, wsInfoDto.DcvConnectionGatewayType);
        }

        /// <summary>
        /// The whole update is marshalled to the application's UI dispatcher with a synchronous
        /// Invoke, so the caller blocks until the message and icon are set.
        /// </summary>
        private void UpdateNetworkStatus(HealthCheckResultType healthCheckResultType, int rtt, string gatewayType)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                string pathToImage;
                string message;
                // Each result type maps to a message and an icon path; InProgress and unrecognized
                // results use the empty icon and leave the round-trip time out of the message.
                switch (healthCheckResultType)
                {
                    case HealthCheckResultType.Success:
                        message = string.Format(HealthCheckSuccessString, Region, rtt);
                        pathToImage = GetPathToSuccessImage();
                        break;
                    case HealthCheckResultType.InProgress:
                        message = string.Format(HealthCheckInProgressString, Region);
                        pathToImage = GetPathToEmptyImage();
                        break;
                    case HealthCheckResultType.Warning:
                        message = string.Format(HealthCheckWarningString, Region, rtt);
                        pathToImage = GetPathToWarningImage();
                        break;
                    case HealthCheckResultType.Failure:
                        message = string.Format(HealthCheckFailureString, Region, rtt);
                        pathToImage = GetPathToErrorImage();
                        break;
                    default:
                        message = string.Format(HealthCheckUnavailableString ,Region);
                        pathToImage = GetPathToEmptyImage();
                        break;
                }

                // When the gateway type string equals the GlobalGateway enum name, a localized
                // note is appended after a space; otherwise the message is used as is.
                NetworkCheckString = gatewayType == DCVEndpointGatewayType.GlobalGateway.ToString() ? $"{message} {LocalizedStrings.CONNECTION_ROUTED_THROUGH_AGA}" : message;

                // The icon paths are absolute files under the application base directory, so
                // RelativeOrAbsolute parses them as absolute URIs.
                var newImage = new BitmapImage(new Uri(pathToImage, UriKind.RelativeOrAbsolute));
                // This code already runs on the UI dispatcher's thread, so CurrentDispatcher is
                // that dispatcher and this Invoke runs the setter immediately.
                Dispatcher.CurrentDispatcher.Invoke(() => NetworkCheckIcon = newImage);
            });
        }

        /// <summary>
        /// The four icon helpers join the application base directory with a fixed asset path under
        /// Assets/icon.
        /// </summary>
        private string GetPathToSuccessImage()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets/icon/Success.png");
        }

        private string GetPathToErrorImage()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets/icon/Error.png");
        }

        private string GetPathToEmptyImage()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets/icon/Empty.png");
        }

        private string GetPathToWarningImage()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets/icon/Warning.png");
        }
    }
}
