/*
 * Backs the smart card PIN page. Commands forward the entered PIN to the presenter as a
 * SecureString, return to registration, or build support web and mailto URLs for
 * WindowsDevice.ExecuteUrl. SetCobrandingAssets picks the logo and support contacts, preferring
 * Windows-specific branding when present and otherwise taking the platform assets, and emits a
 * metric for the branding source it used. Link, email and phone icons are loaded from the
 * application directory when the view model is constructed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.IO;
using System.Security;
using System.Windows.Input;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.Services.Metrics;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;
using WorkSpacesClient.Common.UseCases.SmartCardPinUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.UI;
using WorkSpacesClient.WindowsCommon.Infrastructure;
using System.Windows.Media.Imaging;


namespace WorkSpacesClient.Windows.UseCases.SmartCardPinUseCase
{
    public class SmartCardPinViewModel : WindowsViewModelBase<ISmartCardPinPresenterInput>, ISmartCardPinPresenterOutput
    {

        public RelayCommand ChangeRegistrationCodeCommand { get; set; }
        public RelayCommand OpenItSupportUrlCommand { get; set; }
        public RelayCommand OpenItSupportEmailAddressCommand { get; set; }
        public ICommand PinEnteredCommand { get; private set; } 
        /// <summary>
        /// Read only when the PIN command runs; whatever value is set at that moment is what the
        /// presenter receives.
        /// </summary>
        public SecureString SecurePassword { get; set; }

        /// <summary>
        /// Fallback logo file name, looked up in the Assets folder under the application base
        /// directory.
        /// </summary>
        private const string DEFAULT_LOGO_NAME = "workspaces-branded-logo-desktop@1x.png";

        private SmartCardPinView _view;

        #region Presenter Properties

        private string _logoPath;
        public string LogoPath
        {
            get { return _logoPath; }
            set { SetProperty(ref _logoPath, value); }
        }

        private string _itSupportUrl;
        public string ItSupportUrl
        {
            get { return _itSupportUrl; }
            set { SetProperty(ref _itSupportUrl, value); }
        }

        private string _itSupportEmailAddress;
        public string ItSupportEmailAddress
        {
            get { return _itSupportEmailAddress; }
            set { SetProperty(ref _itSupportEmailAddress, value); }
        }

        private string _itSupportPhoneNumber;
        public string ItSupportPhoneNumber
        {
            get { return _itSupportPhoneNumber; }
            set { SetProperty(ref _itSupportPhoneNumber, value); }
        }

        private BitmapImage _linkIcon;
        public BitmapImage LinkIcon
        {
            get { return _linkIcon; }
            set { SetProperty(ref _linkIcon, value); }
        }

        private BitmapImage _emailIcon;
        public BitmapImage EmailIcon
        {
            get { return _emailIcon; }
            set { SetProperty(ref _emailIcon, value); }
        }

        private BitmapImage _phoneIcon;
        public BitmapImage PhoneIcon
        {
            get { return _phoneIcon; }
            set { SetProperty(ref _phoneIcon, value); }
        }

        /// <summary>
        /// Icon paths are absolute, built from the application base directory when the instance is
        /// created.
        /// </summary>
        private string LinkIconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets/icon/Link.png");
        private string EmailIconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets/icon/Email.png");
        private string PhoneIconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets/icon/Phone.png");

        #endregion

        public SmartCardPinViewModel()
        {
            ChangeRegistrationCodeCommand = new RelayCommand(ReturnToRegisterPage);
            PinEnteredCommand = new RelayCommand(OnPinEntered);
            OpenItSupportUrlCommand = new RelayCommand(OpenItSupportUrl);
            OpenItSupportEmailAddressCommand = new RelayCommand(OpenItSupportEmailAddress);
            LinkIcon = new BitmapImage(new Uri(LinkIconPath, UriKind.RelativeOrAbsolute));
            EmailIcon = new BitmapImage(new Uri(EmailIconPath, UriKind.RelativeOrAbsolute));
            PhoneIcon = new BitmapImage(new Uri(PhoneIconPath, UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// When cobrandingDto and its DeviceTypeWindows entry are both present, the platform assets
        /// are ignored entirely, including the phone number, which that branch never sets.
        /// </summary>
        public void SetCobrandingAssets(PlatformWsAssetsDto platformWsAssets, ClientBrandingDto? cobrandingDto, string assetsDirectoryUrl)
        {
            if (cobrandingDto != null && cobrandingDto.DeviceTypeWindows != null)
            {
                Metric.Emit(Operation.Count, MetricName.CreateSessionAPIReturnedDeviceTypeWindowsBranding);
                if (!string.IsNullOrEmpty(cobrandingDto.DeviceTypeWindows.LogoUrl))
                {
                    LogoPath = cobrandingDto.DeviceTypeWindows.LogoUrl;
                }
                else
                {
                    LogoPath = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets"), DEFAULT_LOGO_NAME);
                }

                // The support link and email are assigned only when non-empty; otherwise they keep
                // whatever values were set earlier.
                if (!string.IsNullOrEmpty(cobrandingDto?.DeviceTypeWindows.SupportLink))
                {
                    ItSupportUrl = cobrandingDto?.DeviceTypeWindows.SupportLink;
                }

                if (!string.IsNullOrEmpty(cobrandingDto?.DeviceTypeWindows.SupportEmail))
                {
                    ItSupportEmailAddress = cobrandingDto?.DeviceTypeWindows.SupportEmail;
                }
            }
            else
            {
                // The cross-platform metric is counted only when the platform assets say they are
                // co-branded, but the logo and contacts below are copied either way.
                if (platformWsAssets?.IsCoBranded == true)
                {
                    Metric.Emit(Operation.Count, MetricName.CreateSessionAPIReturnedCrossPlatformBranding);
                }

                LogoPath = platformWsAssets.WorkSpaceBrandedUrlFullPath;
                ItSupportUrl = platformWsAssets.ItSupportUrl;
                ItSupportEmailAddress = platformWsAssets.ItSupportEmailAddress;
                ItSupportPhoneNumber = platformWsAssets.ItSupportPhoneNumber;
            }
        }

        /// <summary>
        /// Passes the current SecurePassword to the presenter unchanged.
        /// </summary>
        private void OnPinEntered()
        {
            Presenter.EnteredPin(SecurePassword);
        }

        private void ReturnToRegisterPage()
        {
            Presenter.NavigateToRegisterUseCase();
        }

        private void OpenItSupportUrl()
        {
            try
            {
                var supportUrl = ItSupportUrl;
                if (!Uri.IsWellFormedUriString(supportUrl, UriKind.Absolute))
                {
                    supportUrl = Uri.EscapeUriString("http://" + supportUrl);
                }
                WindowsDevice.ExecuteUrl(supportUrl);
            }
            catch (Exception ex)
            {
                // Failures are only logged; the user sees no error.
                Log.Error("Error occurred opening IT support url", ex);
            } 
        }

        private void OpenItSupportEmailAddress()
        {
            try
            {
                // Builds an escaped mailto: URI from the support address and hands it to
                // WindowsDevice.ExecuteUrl like the web link; failures are only logged.
                WindowsDevice.ExecuteUrl(Uri.EscapeUriString("mailto:" + ItSupportEmailAddress));
            }
            catch (Exception ex)
            {
                Log.Error("Error occurred opening IT support email address", ex);
            }
        }

    }
}
