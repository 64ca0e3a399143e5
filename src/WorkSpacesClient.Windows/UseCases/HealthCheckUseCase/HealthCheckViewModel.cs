/*
 * Dialog view model that shows the results of a series of connection checks as six rows, each with
 * a text, a text brush and an icon, all exposed as change-notifying properties. Callers supply
 * context through SetView, SetRegion, SetMessagingAssets, SetIsStreaming and SetIsAuthenticated.
 * They do this before SetStatuses, because LoadStatuses reads those values only at that moment and
 * setting them raises no notification. SetStatuses delivers one result per check by list position.
 * LoadStatuses maps each result to a localized string, an icon file and a brush, then sizes the
 * dialog. Region and IsStreaming are static and so shared by every instance, and closing the
 * dialog window disposes the view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;
using WorkSpacesClient.Common.UseCases.HealthCheckUseCase;
using WorkSpacesClient.Windows.Infrastructure.Dialog;

namespace WorkSpacesClient.Windows.UseCases.HealthCheckUseCase
{
    class HealthCheckViewModel : DialogViewModelBase<IHealthCheckPresenterInput>, IHealthCheckPresenterOutput
    {
        /// <summary>
        /// Ports are kept as strings because they are only substituted into format strings; TCP and
        /// UDP share the same value.
        /// </summary>
        private const string PORT_TCP = "4172";
        private const string PORT_UDP = "4172";
        private const string WSP_PORT = "4195";

        /// <summary>
        /// The constructor applies the default sizes, and LoadStatuses switches height between 650
        /// and 512, or to 199 or a literal 69 while streaming.
        /// </summary>
        private const int DEFAULT_GRID_WIDTH = 400;
        private const int DEFAULT_GRID_HEIGHT = 650;
        private const int REDUCED_GRID_HEIGHT = 512;
        private const int DEFAULT_BORDER_HEIGHT = 1;
        private const int INSTREAMING_GRID_HEIGHT = 199;
        private const int DEFAULT_ICON_HEIGHT = 18;

        /// <summary>
        /// TextColorKnown marks rows with a settled result (success, warning or failure);
        /// TextColorUnknown marks rows in progress or unavailable and is every row's starting
        /// color.
        /// </summary>
        private readonly Brush TextColorKnown = (Brush)new BrushConverter().ConvertFromString("#16191F");
        private readonly Brush TextColorUnknown = (Brush)new BrushConverter().ConvertFromString("#879596");

        /// <summary>
        /// Set only through SetView; InitializeAsync dereferences it without a check, so SetView
        /// must come first, while LoadStatuses and the close handler allow null.
        /// </summary>
        IHealthCheckPopUpItem _view;

        /// <summary>
        /// Working copies of the *StringsData arrays made in the constructor; each is indexed by
        /// (int)HealthCheckName, so entry order must match that enum.
        /// </summary>
        List<string> _inProgressStrings;
        List<string> _successStrings;
        List<string> _failureStrings;
        List<string> _warningStrings;
        List<string> _unavailableStrings;


        /// <summary>
        /// One result per check by position: entry i is read as (HealthCheckName)i.
        /// </summary>
        List<HealthCheckResultType> _statuses;

        /// <summary>
        /// The Tcp and Udp entries are formatted here with the port, while the others stay format
        /// strings that receive Region, and for some result types RoundTripTime, in
        /// LoadStatusStringAndIcon.
        /// </summary>
        private readonly string[] _inProgressStringsData =
        {
            LocalizedStrings.CONNECTION_IN_PROGRESS_NETWORK,
            LocalizedStrings.CONNECTION_IN_PROGRESS_INTERNET,
            LocalizedStrings.CONNECTION_IN_PROGRESS_WORKSPACES,
            string.Format(LocalizedStrings.CONNECTION_IN_PROGRESS_TCP, PORT_TCP),
            string.Format(LocalizedStrings.CONNECTION_IN_PROGRESS_UDP, PORT_UDP),
            LocalizedStrings.CONNECTION_IN_PROGRESS_ROUND_TRIP_TIME,
        };

        private readonly string[] _successStringsData =
        {
            LocalizedStrings.CONNECTION_SUCCESS_NETWORK,
            LocalizedStrings.CONNECTION_SUCCESS_INTERNET,
            LocalizedStrings.CONNECTION_SUCCESS_WORKSPACES,
            string.Format(LocalizedStrings.CONNECTION_SUCCESS_TCP, PORT_TCP),
            string.Format(LocalizedStrings.CONNECTION_SUCCESS_UDP, PORT_UDP),
            LocalizedStrings.CONNECTION_SUCCESS_ROUND_TRIP_TIME,
        };

        private readonly string[] _failureStringsData =
        {
            LocalizedStrings.NO_CONNECTION_NETWORK,
            LocalizedStrings.NO_CONNECTION_INTERNET,
            LocalizedStrings.NO_CONNECTION_WORKSPACES,
            string.Format(LocalizedStrings.NO_CONNECTION_TCP, PORT_TCP),
            string.Format(LocalizedStrings.NO_CONNECTION_UDP, PORT_UDP),
            LocalizedStrings.NO_CONNECTION_ROUND_TRIP_TIME,
        };

        private readonly string[] _unavailableStringsData =
        {
            LocalizedStrings.CONNECTION_UNAVAILABLE_NETWORK,
            LocalizedStrings.CONNECTION_UNAVAILABLE_INTERNET,
            LocalizedStrings.CONNECTION_UNAVAILABLE_WORKSPACES,
            string.Format(LocalizedStrings.CONNECTION_UNAVAILABLE_TCP, PORT_TCP),
            string.Format(LocalizedStrings.CONNECTION_UNAVAILABLE_UDP, PORT_UDP),
            LocalizedStrings.CONNECTION_UNAVAILABLE_ROUND_TRIP_TIME,
        };

        /// <summary>
        /// Read for the warning result types (FailureInAGA, TcpBlocked, UdpBlocked); only the Tcp,
        /// Udp and RoundTripTime positions hold text.
        /// </summary>
        private readonly string[] _warningStringsData =
        {
            null, null, null,
            LocalizedStrings.NO_CONNECTION_ONE_PROTOCOL_TCP,
            LocalizedStrings.NO_CONNECTION_ONE_PROTOCOL_UDP,
            LocalizedStrings.NO_CONNECTION_WARNING_ROUND_TRIP_TIME,
        };

        /// <summary>
        /// Static, so a region or streaming flag set through one instance stays visible to every
        /// later instance until it is set again.
        /// </summary>
        public static string Region { get; private set; }

        public static bool IsStreaming { get; private set; }

        /// <summary>
        /// Together with MessagingDescription, decides in shouldNotShowNetworkTelemetryMessage
        /// whether the taller layout is used.
        /// </summary>
        public bool IsAuthenticated { get; private set; }

        /// <summary>
        /// Passed as argument {1} to success, failure and FailureInAGA texts; it raises no
        /// notification, so it must be set before SetStatuses to appear.
        /// </summary>
        public string RoundTripTime { get; set; }

        public string CssEndpoint { get; private set; }

        public string MessagingDescription { get; private set; }

        /// <summary>
        /// While streaming, this is compared with DCVEndpointGatewayType.DAAppGateway.ToString() to
        /// decide whether the routed-through note is appended to the Network row.
        /// </summary>
        public string DcvConnectionGatewayType { get; set; }

        /// <summary>
        /// Order equals the positions in the status list and in the string arrays: Network is 0 and
        /// RoundTripTime is 5. General (6) has no row and is skipped by LoadStatuses.
        /// </summary>
        private enum HealthCheckName
        {
            Network, Internet, WorkSpaces, Tcp, Udp, RoundTripTime, General
        }

        private readonly IDevice _device;

        /// <summary>
        /// Every row starts with a spinner, the in-progress text and the unknown brush. An
        /// InProgress result later swaps the spinner for the empty icon. The close handler
        /// subscribed here is removed in OnDispose.
        /// </summary>
        public HealthCheckViewModel(IDevice device)
        {   
            _device = device;

            _statuses = new List<HealthCheckResultType>();
            _inProgressStrings = new List<string>(_inProgressStringsData);
            _successStrings = new List<string>(_successStringsData);
            _failureStrings = new List<string>(_failureStringsData);
            _warningStrings = new List<string>(_warningStringsData);
            _unavailableStrings = new List<string>(_unavailableStringsData);

            // The spinner loads through a relative URI, while result icons in
            // LoadStatusStringAndIcon load from absolute file paths under the application base
            // directory.
            NetworkCheckIcon = new BitmapImage(new Uri("Assets/icon/ias-spinner.gif", UriKind.Relative));
            InternetCheckIcon = new BitmapImage(new Uri("Assets/icon/ias-spinner.gif", UriKind.RelativeOrAbsolute));
            WorkSpacesCheckIcon = new BitmapImage(new Uri("Assets/icon/ias-spinner.gif", UriKind.RelativeOrAbsolute));
            TcpCheckIcon = new BitmapImage(new Uri("Assets/icon/ias-spinner.gif", UriKind.RelativeOrAbsolute));
            UdpCheckIcon = new BitmapImage(new Uri("Assets/icon/ias-spinner.gif", UriKind.RelativeOrAbsolute));
            RoundTripTimeCheckIcon = new BitmapImage(new Uri("Assets/icon/ias-spinner.gif", UriKind.RelativeOrAbsolute));

            NetworkCheckString = LocalizedStrings.CONNECTION_IN_PROGRESS_NETWORK;
            InternetCheckString = LocalizedStrings.CONNECTION_IN_PROGRESS_INTERNET;
            WorkSpacesCheckString = LocalizedStrings.CONNECTION_IN_PROGRESS_WORKSPACES;
            // The TCP and UDP texts are formatted with the port so they match the preformatted
            // list entries.
            TcpCheckString = string.Format(LocalizedStrings.CONNECTION_IN_PROGRESS_TCP, PORT_TCP);
            UdpCheckString = string.Format(LocalizedStrings.CONNECTION_IN_PROGRESS_UDP, PORT_UDP);
            RoundTripTimeCheckString = LocalizedStrings.CONNECTION_IN_PROGRESS_ROUND_TRIP_TIME;


            NetworkCheckTextColor = TextColorUnknown;
            InternetCheckTextColor = TextColorUnknown;
            WorkSpacesCheckTextColor = TextColorUnknown;
            TcpCheckTextColor = TextColorUnknown;
            UdpCheckTextColor = TextColorUnknown;
            RoundTripTimeCheckTextColor = TextColorUnknown;

            HealthCheckWidth = DEFAULT_GRID_WIDTH;
            HealthCheckHeight = DEFAULT_GRID_HEIGHT;
            HealthCheckBorderHeight = DEFAULT_BORDER_HEIGHT;
            HealthCheckIconHeight = DEFAULT_ICON_HEIGHT;
            OnDialogWindowClosed += HealthCheckViewModel_OnDialogWindowClosed;
        }

        public override string DialogTitle => LocalizedStrings.NETWORK_DIALOG;

        private int _healthCheckWidth;


        public int HealthCheckWidth
        {
            get => _healthCheckWidth;
            set => SetProperty(ref _healthCheckWidth, value);
        }

        private int _healthCheckHeight;
        public int HealthCheckHeight
        {

            get => _healthCheckHeight;
            set => SetProperty(ref _healthCheckHeight, value);
        }

        private int _healthCheckBorderHeight;
        public int HealthCheckBorderHeight
        {

            get => _healthCheckBorderHeight;
            set => SetProperty(ref _healthCheckBorderHeight, value);
        }
        private int _healthCheckIconHeight;
        public int HealthCheckIconHeight
        {

            get => _healthCheckIconHeight;
            set => SetProperty(ref _healthCheckIconHeight, value);
        }

        private BitmapImage _networkCheckIcon;
        public BitmapImage NetworkCheckIcon
        {
            get => _networkCheckIcon;
            set => SetProperty(ref _networkCheckIcon, value);
        }

        private BitmapImage _internetCheckIcon;

        public BitmapImage InternetCheckIcon
        {
            get => _internetCheckIcon;
            set => SetProperty(ref _internetCheckIcon, value);
        }

        private BitmapImage _workSpacesCheckIcon;

        public BitmapImage WorkSpacesCheckIcon
        {
            get => _workSpacesCheckIcon;
            set => SetProperty(ref _workSpacesCheckIcon, value);
        }

        private BitmapImage _tcpCheckIcon;

        public BitmapImage TcpCheckIcon
        {
            get => _tcpCheckIcon;
            set => SetProperty(ref _tcpCheckIcon, value);
        }

        private BitmapImage _udpCheckIcon;

        public BitmapImage UdpCheckIcon
        {
            get => _udpCheckIcon;
            set => SetProperty(ref _udpCheckIcon, value);
        }

        private BitmapImage _roundTripTimeCheckIcon;

        public BitmapImage RoundTripTimeCheckIcon
        {
            get => _roundTripTimeCheckIcon;
            set => SetProperty(ref _roundTripTimeCheckIcon, value);
        }

        private string _networkCheckString;

        public string NetworkCheckString
        {
            get => _networkCheckString;
            set => SetProperty(ref _networkCheckString, value);
        }

        private string _internetCheckString;

        public string InternetCheckString
        {
            get => _internetCheckString;
            set => SetProperty(ref _internetCheckString, value);
        }

        private string _workSpacesCheckString;

        public string WorkSpacesCheckString
        {
            get => _workSpacesCheckString;
            set => SetProperty(ref _workSpacesCheckString, value);
        }

        private string _tcpCheckString;

        public string TcpCheckString
        {
            get => _tcpCheckString;
            set => SetProperty(ref _tcpCheckString, value);
        }

        private string _udpCheckString;

        public string UdpCheckString
        {
            get => _udpCheckString;
            set => SetProperty(ref _udpCheckString, value);
        }

        private string _roundTripTimeCheckString;

        public string RoundTripTimeCheckString
        {
            get => _roundTripTimeCheckString;
            set => SetProperty(ref _roundTripTimeCheckString, value);
        }
        private Brush _networkCheckTextColor;

        public Brush NetworkCheckTextColor
        {
            get => _networkCheckTextColor;
            set => SetProperty(ref _networkCheckTextColor, value);
        }
        private Brush _internetCheckTextColor;

        public Brush InternetCheckTextColor
        {
            get => _internetCheckTextColor;
            set => SetProperty(ref _internetCheckTextColor, value);
        }
        private Brush _workSpacesCheckTextColor;

        public Brush WorkSpacesCheckTextColor
        {
            get => _workSpacesCheckTextColor;
            set => SetProperty(ref _workSpacesCheckTextColor, value);
        }
        private Brush _tcpCheckTextColor;

        public Brush TcpCheckTextColor
        {
            get => _tcpCheckTextColor;
            set => SetProperty(ref _tcpCheckTextColor, value);
        }
        private Brush _udpCheckTextColor;

        public Brush UdpCheckTextColor
        {
            get => _udpCheckTextColor;
            set => SetProperty(ref _udpCheckTextColor, value);
        }
        private Brush _roundTripTimeCheckTextColor;
        public Brush RoundTripTimeCheckTextColor
        {
            get => _roundTripTimeCheckTextColor;
            set => SetProperty(ref _roundTripTimeCheckTextColor, value);
        }

        /// <summary>
        /// Forwards the proxy settings and the device's app data folder (null when no device was
        /// given) to the view; ConfigureAwait(true) resumes on the captured context.
        /// </summary>
        public async Task InitializeAsync(ProxySettings proxySettings) 
        {
            #nullable enable
            await _view.InitializeAsync(proxySettings, _device?.AppDataFolder).ConfigureAwait(true);
            #nullable disable
        }

        /// <summary>
        /// Replaces the list and redraws rows from it; a list shorter than six leaves the rows past
        /// its end unchanged.
        /// </summary>
        public void SetStatuses(List<HealthCheckResultType> statuses)
        {
            _statuses = statuses;
            LoadStatuses();
        }

        /// <summary>
        /// True when there is no message text or the user is not authenticated; either case selects
        /// the shorter layout.
        /// </summary>
        private bool shouldNotShowNetworkTelemetryMessage()
        {
            return string.IsNullOrEmpty(MessagingDescription) || !IsAuthenticated;
        }

        /// <summary>
        /// Redraws each row, then sizes the dialog. Example: when not streaming, authenticated and
        /// with a description, the height is 650; with no description it is 512. While streaming,
        /// the view hides its grid panels, the border height drops to 0 and the height becomes 199
        /// with the message or 69 without it.
        /// </summary>
        private void LoadStatuses()
        {
            for (int i = 0; i < _statuses.Count; i++)
            {
                // General is filtered by value, so a status in that position changes nothing on
                // screen.
                if (!((HealthCheckName)i).Equals(HealthCheckName.General))
                {
                    LoadStatusStringAndIcon(_statuses[i], (HealthCheckName)i);
                }
            }

            bool shouldNotShowMessage = shouldNotShowNetworkTelemetryMessage();

            if (shouldNotShowMessage)
            {
                HealthCheckHeight = REDUCED_GRID_HEIGHT;
            }
            else
            {
                HealthCheckHeight = DEFAULT_GRID_HEIGHT;
            }
        
            if (IsStreaming)
            {
                // The view may not be set yet, hence the null-conditional call; the sizes are
                // applied either way.
                _view?.hideGridPanels();
                HealthCheckWidth = DEFAULT_GRID_WIDTH;
                HealthCheckBorderHeight = 0;
                if (shouldNotShowMessage)
                {
                    HealthCheckHeight = 69;
                }
                else
                {
                    HealthCheckHeight = INSTREAMING_GRID_HEIGHT;
                }
            }
        }
        /// <summary>
        /// Runs synchronously on the application dispatcher, so bound properties and new
        /// BitmapImage objects are created on the UI thread whatever thread SetStatuses was called
        /// from.
        /// </summary>
        private void LoadStatusStringAndIcon(HealthCheckResultType healthCheckResultType, HealthCheckName healthCheckName)
        {  
            App.Current.Dispatcher.Invoke(() =>
            {
                string checkString;
                string imagePath;
                Brush brush;

                // Each result type picks a string list, an icon and a brush; string.Format ignores
                // surplus arguments, so Region and RoundTripTime can be passed even when a text
                // uses fewer placeholders.
                if (healthCheckResultType.Equals(HealthCheckResultType.Success))
                {
                    checkString = string.Format(_successStrings[(int)healthCheckName], Region, RoundTripTime);
                    imagePath = GetPathToSuccessImage();
                    brush = TextColorKnown;
                }
                else if (healthCheckResultType.Equals(HealthCheckResultType.InProgress))
                {
                    checkString = string.Format(_inProgressStrings[(int)healthCheckName], Region);
                    imagePath = GetPathToEmptyImage();
                    brush = TextColorUnknown;
                }
                else if (healthCheckResultType.Equals(HealthCheckResultType.FailureInAGA))
                {
                    // FailureInAGA fills the warning text with Region and RoundTripTime, unlike
                    // the two blocked cases below, which pass ports.
                    checkString = string.Format(_warningStrings[(int)healthCheckName], Region, RoundTripTime);
                    imagePath = GetPathToWarningImage();
                    brush = TextColorKnown;
                }
                else if (healthCheckResultType.Equals(HealthCheckResultType.Unavailable))
                {
                    checkString = string.Format(_unavailableStrings[(int)healthCheckName], Region);
                    imagePath = GetPathToEmptyImage();
                    brush = TextColorUnknown;
                }
                else if (healthCheckResultType.Equals(HealthCheckResultType.TcpBlocked))
                {
                    // Example: TcpBlocked at position 3 (Tcp) formats
                    // NO_CONNECTION_ONE_PROTOCOL_TCP with {0} = 4172 and {1} = 4195; UdpBlocked
                    // passes the same two ports in the opposite order.
                    checkString = string.Format(_warningStrings[(int)healthCheckName], PORT_TCP, WSP_PORT);
                    imagePath = GetPathToWarningImage();
                    brush = TextColorKnown;
                }
                else if (healthCheckResultType.Equals(HealthCheckResultType.UdpBlocked))
                {
                    checkString = string.Format(_warningStrings[(int)healthCheckName], WSP_PORT, PORT_TCP);
                    imagePath = GetPathToWarningImage();
                    brush = TextColorKnown;
                }
                else
                {
                    // Any result type not matched above gets the failure text, the error icon and
                    // the known brush.
                    checkString = string.Format(_failureStrings[(int)healthCheckName], Region, RoundTripTime);
                    imagePath = GetPathToErrorImage();
                    brush = TextColorKnown;
                }
                // RelativeOrAbsolute is needed because the GetPathTo helpers return absolute
                // paths.
                var image = new BitmapImage(new Uri(imagePath, UriKind.RelativeOrAbsolute));
                UpdateImageAndText(healthCheckName, checkString, brush, image);
            });
        }

        /// <summary>
        /// Writes one row's text, brush and icon. The caller already runs inside the application
        /// dispatcher's Invoke, so Dispatcher.CurrentDispatcher is that same dispatcher and the
        /// icon assignments run synchronously.
        /// </summary>
        private void UpdateImageAndText(HealthCheckName healthCheckName, string textField, Brush textColor, BitmapImage newImage)
        {
            if (healthCheckName.Equals(HealthCheckName.Network))
            {
                NetworkCheckString = textField;
                NetworkCheckTextColor = textColor;
                Dispatcher.CurrentDispatcher.Invoke(() =>  NetworkCheckIcon = newImage );
            }
            if (healthCheckName.Equals(HealthCheckName.Internet))
            {
                InternetCheckString = textField;
                InternetCheckTextColor = textColor;
                Dispatcher.CurrentDispatcher.Invoke(() => InternetCheckIcon = newImage);
            }
            if (healthCheckName.Equals(HealthCheckName.WorkSpaces))
            {
                WorkSpacesCheckString = textField;
                WorkSpacesCheckTextColor = textColor;
                Dispatcher.CurrentDispatcher.Invoke(() => WorkSpacesCheckIcon = newImage);
            }
            if (healthCheckName.Equals(HealthCheckName.Tcp))
            {
                TcpCheckString = textField;
                TcpCheckTextColor = textColor;
                Dispatcher.CurrentDispatcher.Invoke(() => TcpCheckIcon = newImage);
            }
            if (healthCheckName.Equals(HealthCheckName.Udp))
            {
                UdpCheckString = textField;
                UdpCheckTextColor = textColor;
                Dispatcher.CurrentDispatcher.Invoke(() => UdpCheckIcon = newImage);
            }
            // While streaming, every check writes into the Network row, so after LoadStatuses that
            // row shows the last check processed. With six statuses that is RoundTripTime, whose
            // own row is not written in this mode. Example: a DAAppGateway gateway type and a
            // Success at position 5 give the round-trip success text followed by
            // CONNECTION_ROUTED_THROUGH_AGA.
            if (IsStreaming)
            {
                NetworkCheckString = DcvConnectionGatewayType == DCVEndpointGatewayType.DAAppGateway.ToString() ? 
                    string.Format("{0} {1}", textField, LocalizedStrings.CONNECTION_ROUTED_THROUGH_AGA) : textField;
                NetworkCheckTextColor= textColor;
                Dispatcher.CurrentDispatcher.Invoke(() => NetworkCheckIcon = newImage);
            } else if (healthCheckName.Equals(HealthCheckName.RoundTripTime))
            {
                RoundTripTimeCheckString = textField;
                RoundTripTimeCheckTextColor = textColor;
                Dispatcher.CurrentDispatcher.Invoke(() => RoundTripTimeCheckIcon = newImage);
            }
        }

        /// <summary>
        /// The stored view is used by InitializeAsync, by LoadStatuses while streaming, and by the
        /// window-closed handler, which disposes it.
        /// </summary>
        public void SetView(IHealthCheckPopUpItem view)
        {
            _view = view;
        }
        /// <summary>
        /// Writes the static Region, so the value outlives this instance; it reaches the row texts
        /// only on the next SetStatuses.
        /// </summary>
        public void SetRegion(string localizedRegion)
        {
            Region = localizedRegion;
        }

        /// <summary>
        /// MessagingDescription decides the layout height on the next LoadStatuses; CssEndpoint is
        /// stored for readers of the property.
        /// </summary>
        public void SetMessagingAssets(string messagingDescription, string cssEndpoint)
        {
            CssEndpoint = cssEndpoint;
            MessagingDescription = messagingDescription;
        }

        /// <summary>
        /// Static flag that switches LoadStatuses and UpdateImageAndText into the single-row
        /// streaming layout for this instance and later ones.
        /// </summary>
        public void SetIsStreaming(bool isStreaming)
        {
            IsStreaming = isStreaming;
        }

        public void SetIsAuthenticated(bool isAuthenticated)
        {
            IsAuthenticated = isAuthenticated;
        }

        /// <summary>
        /// Icon paths are absolute files under AppDomain.CurrentDomain.BaseDirectory, so these
        /// images are read from disk beside the application.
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

        public void ShowErrorWithoutRetry(string localizedMessage)
        {
        }

        public void ShowErrorWithRetry(string localizedMessage)
        {
        }

        /// <summary>
        /// Unsubscribes the constructor's handler so that closing the window no longer disposes the
        /// view through this instance.
        /// </summary>
        public override void OnDispose()
        {
            OnDialogWindowClosed -= HealthCheckViewModel_OnDialogWindowClosed;
        }

        /// <summary>
        /// Disposes the view when the dialog window closes; a view that was never set is skipped.
        /// </summary>
        private void HealthCheckViewModel_OnDialogWindowClosed(object sender, System.EventArgs e)
        {
            if (_view != null)
            {
                _view.Dispose();
            }
        }
    }
}
