/*
 * Drives the USB device redirection dialog and watches the system for USB hubs being added or
 * removed. The presenter feeds device DTOs to PopulateDeviceList, which turns them into
 * DeviceViewModel rows split into usable and unusable lists. Each row holds its parent and calls
 * back on every Location change, so the parent can send other devices of the same camera or video
 * type back to local and re-check whether Save is enabled. Save sends every usable row's state and
 * the remember flag to the presenter. UsbDevicesWatcher listens for WMI creation and deletion
 * events, merges bursts with a 500 ms timer, and raises DeviceListChanged on the main thread.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Windows.Data;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.Localization;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.DesktopDeviceRedirectionUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.Windows.UI;

namespace WorkSpacesClient.Windows.UseCases.DesktopDeviceRedirectionUseCase
{
    public class DevicePopupViewModel : DialogViewModelBase<IDesktopDeviceRedirectionPresenterInput>, IDesktopDeviceRedirectionPresenterOutput
    {
        #region Public Properties
        public ObservableCollection<DeviceViewModel> DisplayedDevices { get; }

        public ObservableCollection<DeviceViewModel> NotUseableDevices { get; }

        public ObservableCollection<DeviceRedirectionState> RedirectionStates { get; }

        public RelayCommand SaveCommand { get; }
        public RelayCommand CancelCommand { get; }
        public RelayCommand InstallDriverCommand { get; }
        #endregion

        #region Private Properties

        private ICollectionView devicesView;

        #endregion

        public DevicePopupViewModel()
        {
            _isDialogClosed = false;
            DisplayedDevices = new ObservableCollection<DeviceViewModel>();
            // Default view over DisplayedDevices. Its filter only hides rows and never removes
            // them, so Save and SaveCommandCanExecute still see hidden HID devices.
            devicesView = CollectionViewSource.GetDefaultView(DisplayedDevices);
            devicesView.Filter = (o) =>
            {
                // With ShowHID true every row passes; with it false only rows whose IsHID is false
                // stay visible.
                return ShowHID || !(o as DeviceViewModel).IsHID;
            };
            NotUseableDevices = new ObservableCollection<DeviceViewModel>();
            // CanExecute is re-queried only when DeviceListDirty raises it, which happens at the
            // end of population and on each row's Location change.
            SaveCommand = new RelayCommand(Save, SaveCommandCanExecute);
            CancelCommand = new RelayCommand(Cancel);
            InstallDriverCommand = new RelayCommand(InstallDriver);
            ShowInstallDriver = false;

            // Index 0 must stay Local and index 1 Remote, because OnLanguageChanged retranslates
            // the descriptions by position.
            RedirectionStates = new ObservableCollection<DeviceRedirectionState>
            {
                new DeviceRedirectionState { Location = DeviceLocation.Local, Description = LocalizedStrings.DEV_USE_LOCAL_COMBO_ITEM },
                new DeviceRedirectionState { Location = DeviceLocation.Remote, Description = LocalizedStrings.DEV_USE_REMOTE_COMBO_ITEM }
            };
        }
        /// <summary>
        /// Starts true, so HID devices are listed until the view turns ShowHID off.
        /// </summary>
        private bool _showHID = true;

        /// <summary>
        /// Enables Save only when a row's Location differs from what the presenter sent or the
        /// remember flag has changed. Example: a raw device with DeviceRedirectToRemote true maps
        /// to Remote; if the user set its row to Local, the method returns true. Rows are matched
        /// to raw entries by both friendly name and unique ID, and a row with no match is skipped.
        /// </summary>
        private bool SaveCommandCanExecute()
        {
            // Is not allowed to save until the presenter has given us some devices
            if (_rawDeviceList == null)
                return false;

            // after dialog has been closed, button should be disabled
            if (_isDialogClosed)
                return false;

            // Test whether any property has changed
            foreach (DeviceViewModel vm in DisplayedDevices)
            {
                // FirstOrDefault takes the first match, so when name-and-ID pairs are duplicated,
                // every row is compared against the first raw entry.
                var rawDevice = _rawDeviceList.FirstOrDefault(p => p.DeviceFriendlyName == vm.Name &&
                                                            p.DeviceUniqueID == vm.DeviceId);
                if (rawDevice != null)
                {
                    if ((rawDevice.DeviceRedirectToRemote ? DeviceLocation.Remote : DeviceLocation.Local) != vm.Location)
                        return true;
                }
            }

            if (RememberDevicesState != _initialRememberDevicesState)
                return true;

            return false;
        }

        protected override void OnLanguageChanged(object sender, PropertyChangedEventArgs e)
        {
            // Base handling runs first; the combobox item descriptions are then reset by hand
            // because their bindings cannot localise themselves.
            base.OnLanguageChanged(sender, e);

            // translate the redirection state descriptions (they bind to comboboxes and cannot use standard localization)
            RedirectionStates[0].Description = LocalizedStrings.DEV_USE_LOCAL_COMBO_ITEM;
            RedirectionStates[1].Description = LocalizedStrings.DEV_USE_REMOTE_COMBO_ITEM;
            // Same rule as PopulateDeviceList, so the message follows the new language without
            // repopulating the list.
            Message = DisplayedDevices.Count == 0 ? LocalizedStrings.NO_USB_DEVICES_DETECTED : LocalizedStrings.DEVICE_REDIRECT_DIALOG_MESSAGE;
        }
        #region IPresenterOutput Implementation

        // Store the list of passed in devices from the presenter
        private List<DeviceRedirectionDTO> _rawDeviceList { get; set; }

        #region Properties used to show/hide WPF controls depending on what the driver returns

        public bool ShowInstallDriver
        {
            get
            {
                return _showInstallDriver;
            }
            set
            {
                SetProperty(ref _showInstallDriver, value);
            }
        }
        private bool _showInstallDriver;

        public bool ShowRememberDeviceState
        {
            get
            {
                return _showRememberDeviceState;
            }
            set
            {
                SetProperty(ref _showRememberDeviceState, value);
            }
        }
        private bool _showRememberDeviceState;

        public bool ShowHID
        {
            get
            {
                return _showHID;
            }
            set
            {
                SetProperty(ref _showHID, value);
                // Refresh re-runs the filter so rows appear or disappear at once; changing the
                // flag alone does not re-filter the view.
                devicesView.Refresh();
            }
        }

        #endregion

        public bool RememberDevicesState
        {
            get
            {
                return _rememberDevicesState;
            }
            set
            {
                SetProperty(ref _rememberDevicesState, value);
                // IsChanged derives from this value, so its change is announced too.
                OnPropertyChanged(nameof(IsChanged));
            }
        }
        private bool _rememberDevicesState;

        // The RememberDevicesState value last set by the presenter, used to work out
        // whether the RememberDevicesState has changed since then.
        private bool _initialRememberDevicesState;

        // Used to determine whether change can be enabled at UI level
        public bool IsChanged
        {
            // Only the remember flag counts here; device location changes are tracked by
            // SaveCommandCanExecute instead.
            get
            {
                return (!(_initialRememberDevicesState == RememberDevicesState));
            }
        }

        #endregion

        #region Message
        private string _message;

        public string Message
        {
            get { return _message; }
            set
            {
                SetProperty(ref _message, value);
            }
        }
        #endregion

        #region Devices Avaliable
        /// <summary>
        /// Rebuilds both lists from scratch on every call. The raw list is kept as given, before
        /// the loop, because each row's Location setter calls DeviceListDirty, which reads it.
        /// While _populating is set, rows take the states the presenter reported, so two cameras
        /// reported remote both stay remote.
        /// </summary>
        public void PopulateDeviceList(List<DeviceRedirectionDTO> deviceList)
        {
            DisplayedDevices.Clear();
            NotUseableDevices.Clear();
            _rawDeviceList = deviceList;
            _populating = true;

            foreach (DeviceRedirectionDTO rawDevice in deviceList)
            {
                // Type and DeviceId come before Location in the initializer; this order matters
                // because the Location setter reads both.
                DeviceViewModel vm = new DeviceViewModel(this)
                {
                    Name = rawDevice.DeviceFriendlyName,
                    Type = rawDevice.DeviceType,
                    DeviceId = rawDevice.DeviceUniqueID,
                    Location = rawDevice.DeviceRedirectToRemote ? DeviceLocation.Remote : DeviceLocation.Local,
                    IconPath = GetIconPath(rawDevice.DeviceType),
                    Disabled = rawDevice.Disabled,
                    IsHID = rawDevice.IsHID
                };

                // Unusable devices go to a separate list and are left out of both Save and the
                // Save-enabled check.
                if (rawDevice.Useable)
                {
                    DisplayedDevices.Add(vm);
                }
                else
                {
                    NotUseableDevices.Add(vm);
                }
            }

            _populating = false;
            Message = DisplayedDevices.Count == 0 ? LocalizedStrings.NO_USB_DEVICES_DETECTED : LocalizedStrings.DEVICE_REDIRECT_DIALOG_MESSAGE;
            DeviceListDirty();
        }
        #endregion

        /// <summary>
        /// Called by each row after any Location change, and at the end of population, so that the
        /// Save button's enabled state is re-evaluated.
        /// </summary>
        public void DeviceListDirty()
        {
            SaveCommand.RaiseCanExecuteChanged();
        }

        public void SetRememberDevicesStateProperty(bool rememberDevicesState)
        {
            // Setting the property and the baseline to the same value leaves IsChanged false until
            // the user toggles the checkbox.
            RememberDevicesState = rememberDevicesState;
            _initialRememberDevicesState = rememberDevicesState;
        }

        public void ShowRememberDevicesStateCheckbox(bool shouldShow)
        {
            ShowRememberDeviceState = shouldShow;
        }

        public void ShowDeviceDriverInstallUi(bool shouldShow)
        {
            ShowInstallDriver = shouldShow;
        }

        /// <summary>
        /// Audio and AudioIn share one icon, and Camera and VideoDevice share another; any type not
        /// listed gets a null IconPath.
        /// </summary>
        private string GetIconPath(RedirectedDeviceType deviceType)
        {
            switch (deviceType)
            {
                case RedirectedDeviceType.Audio:
                case RedirectedDeviceType.AudioIn:
                    return "/Assets/icon/device_audio.png";
                case RedirectedDeviceType.Camera:
                case RedirectedDeviceType.VideoDevice:
                    return "/Assets/icon/device_video.png";
                case RedirectedDeviceType.Storage:
                    return "/Assets/icon/device_storage.png";
                case RedirectedDeviceType.Scanner:
                    return "/Assets/icon/device_scanner.png";
                case RedirectedDeviceType.SmartCard:
                    return "/Assets/icon/device_smartcard.png";
                case RedirectedDeviceType.Other:
                    return "/Assets/icon/device_usb_other.png";
                default:
                    return null;
            }
        }

        #region Command Methods
        /// <summary>
        /// After the user makes a row remote, every other displayed row of exactly that type is set
        /// to Local. Camera and VideoDevice are distinct types, so one does not push the other
        /// back. Each of these assignments goes through the Location setter, which does not recurse
        /// because the new value is Local.
        /// </summary>
        public void UseExclusive(RedirectedDeviceType type, string deviceId)
        {
            // the presenter's states are shown as they are; only the user's choice takes the others' camera
            if (_populating)
            {
                return;
            }
            // Filters DisplayedDevices rather than the view, so hidden HID rows of that type are
            // changed too.
            var otherDevicesOfType = DisplayedDevices.Where(d => d.Type == type && d.DeviceId != deviceId);
            foreach (DeviceViewModel deviceViewModel in otherDevicesOfType)
            {
                deviceViewModel.Location = DeviceLocation.Local;
            }
        }

        /// <summary>
        /// Builds one DTO per displayed row, including rows hidden by the HID filter; Disabled and
        /// IsHID are not copied into it. The remember flag is sent alongside the list.
        /// </summary>
        private void Save()
        {
            List<DeviceRedirectionDTO> deviceRedirectionValues = new();
            foreach (DeviceViewModel viewModel in DisplayedDevices)
            {
                DeviceRedirectionDTO dto = new()
                {
                    DeviceFriendlyName = viewModel.Name,
                    DeviceUniqueID = viewModel.DeviceId,
                    DeviceType = viewModel.Type,
                    DeviceRedirectToRemote = (viewModel.Location == DeviceLocation.Remote)
                };
                deviceRedirectionValues.Add(dto);
            }
            Presenter.UpdateDevicesState(deviceRedirectionValues, RememberDevicesState);
            CloseDialog();
            _isDialogClosed = true; // This is required as when close dialog is invoked on button press this function gets called and re-opens value you just clicked.
        }

        private void Cancel()
        {
            CloseDialog();
            // Marks the dialog as closed so that SaveCommandCanExecute returns false from then on.
            _isDialogClosed = true;
        }

        private void InstallDriver()
        {
            Presenter.InstallDriver();
        }
        #endregion

        public override string DialogTitle => LocalizedStrings.DEVICE_REDIRECT_DIALOG_TITLE;

        private bool _isDialogClosed { get; set; }

        /// <summary>
        /// True only while PopulateDeviceList builds rows; UseExclusive checks it to leave the
        /// presenter's states untouched.
        /// </summary>
        private bool _populating;

    }

    /// <summary>
    /// One row of the dialog; it keeps its parent so that Location changes can report back.
    /// </summary>
    public class DeviceViewModel : ObservableObject
    {
        public DeviceViewModel(DevicePopupViewModel parentViewModel)
        {
            _parentViewModel = parentViewModel;
        }

        private DevicePopupViewModel _parentViewModel;

        #region Device Identifiers

        public string DeviceId { get; set; }
        #endregion

        #region Device Name
        private string _name;

        public string Name
        {
            get { return _name; }
            set
            {
                SetProperty(ref _name, value);
            }
        }
        #endregion

        #region Icon
        private string _iconPath;
        public string IconPath
        {
            get { return _iconPath; }
            set
            {
                SetProperty(ref _iconPath, value);
            }
        }
        #endregion

        #region Device Type
        private RedirectedDeviceType _deviceType;
        public RedirectedDeviceType Type
        {
            get { return _deviceType; }
            set
            {
                SetProperty(ref _deviceType, value);
            }
        }
        #endregion

        #region Location
        private DeviceLocation _location;
        public DeviceLocation Location
        {
            get { return _location; }
            set
            {
                SetProperty(ref _location, value);
                // Only a move to Remote by a Camera or VideoDevice triggers exclusivity. Both
                // callbacks run even when the value did not change, because SetProperty's result
                // is not checked.
                if (value == DeviceLocation.Remote && Type is RedirectedDeviceType.Camera or RedirectedDeviceType.VideoDevice)
                {
                    _parentViewModel.UseExclusive(Type, DeviceId);
                }
                _parentViewModel.DeviceListDirty();
            }
        }
        #endregion

        #region Disabled

        private bool _disabled;

        public bool Disabled
        {
            get { return _disabled; }
            set
            {
                SetProperty(ref _disabled, value);
            }
        }
        #endregion

        public bool IsHID
        {
            get { return _isHID; }
            set
            {
                SetProperty(ref _isHID, value);
            }
        }
        private bool _isHID;
    }

    /// <summary>
    /// Item for the Local/Remote combobox. Description raises change notification so it can be
    /// retranslated; Location does not.
    /// </summary>
    public class DeviceRedirectionState : ObservableObject
    {
        public DeviceLocation Location { get; set; }

        private string _description;

        public string Description
        {
            get { return _description; }
            set
            {
                SetProperty(ref _description, value);
            }
        }
    }

    /// <summary>
    /// The WMI watchers are built in the constructor, started and stopped on demand, and released
    /// in Dispose. If building them throws, whichever watcher was not created stays null and the ?.
    /// calls skip it, while the timer still exists.
    /// </summary>
    public class UsbDevicesWatcher : IUsbDevicesWatcher
    {
        private readonly IWindowManager _windowManager;
        private ManagementEventWatcher _insertWatcher;
        private ManagementEventWatcher _removeWatcher;
        /// <summary>
        /// Debounce timer of 500 ms, created disabled; each hub event restarts it, so a burst of
        /// events produces one notification 500 ms after the last event.
        /// </summary>
        private readonly System.Timers.Timer _deviceChangedTimer = new(500) { Enabled = false };

        /// <summary>
        /// A multicast Func returns only the last subscriber's task, and UsbDeviceListChanged
        /// discards even that.
        /// </summary>
        public event Func<System.Threading.Tasks.Task> DeviceListChanged;

        public UsbDevicesWatcher(IWindowManager windowManager)
        {
            _windowManager = windowManager;
            _deviceChangedTimer.Elapsed += UsbDeviceListChanged;

            try
            {
                // WITHIN 2 asks WMI to poll every 2 seconds and only Win32_USBHub instances are
                // watched; the handler ignores the event details and passes on only the fact that
                // something changed.
                WqlEventQuery insertQuery = new("SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_USBHub'");
                _insertWatcher = new ManagementEventWatcher(insertQuery);
                _insertWatcher.EventArrived += DeviceChangedEvent;

                WqlEventQuery removeQuery = new("SELECT * FROM __InstanceDeletionEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_USBHub'");
                _removeWatcher = new ManagementEventWatcher(removeQuery);
                _removeWatcher.EventArrived += DeviceChangedEvent;
            }
            catch (Exception ex)
            {
                Log.Warning($"Unable to construct USB Device Watcher, meaning devices will not update in device redirection dialog: {ex.Message}");
            }
        }

        public void Start()
        {
            try
            {
                _insertWatcher?.Start();
                _removeWatcher?.Start();
            }
            catch (Exception ex)
            {
                Log.Warning($"Unable to start USB Device Watcher, meaning devices will not update in device redirection dialog: {ex.Message}");
            }
        }
        public void Stop()
        {
            try
            {
                _insertWatcher?.Stop();
                _removeWatcher?.Stop();
            }
            catch (Exception ex)
            {
                Log.Warning($"Unable to stop USB Device Watcher: {ex.Message}");
            }
        }

        /// <summary>
        /// Stop then Start resets the countdown. Example: events at 0, 300 and 600 ms fire
        /// UsbDeviceListChanged once, at about 1100 ms.
        /// </summary>
        private void DeviceChangedEvent(object sender, EventArrivedEventArgs e)
        {
            _deviceChangedTimer.Stop();
            _deviceChangedTimer.Start();
        }
        private void UsbDeviceListChanged(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stops the timer so it fires once per burst, rather than every 500 ms as the default
            // AutoReset would.
            _deviceChangedTimer.Stop();
            // Elapsed runs on a thread-pool thread, so the event is moved to the main thread
            // before subscribers run.
            _windowManager.ExecuteOnMainThread(() =>
            {
                _ = DeviceListChanged?.Invoke();
            });
        }

        public void Dispose()
        {
            // Unhooking the handlers first keeps later timer or WMI events from reaching this
            // object's handlers once the resources are released.
            _deviceChangedTimer.Elapsed -= UsbDeviceListChanged;
            _deviceChangedTimer?.Dispose();

            if (_insertWatcher is not null)
            {
                _insertWatcher.EventArrived -= DeviceChangedEvent;
                _insertWatcher?.Dispose();
                _insertWatcher = null;
            }

            if (_removeWatcher is not null)
            {
                _removeWatcher.EventArrived -= DeviceChangedEvent;
                _removeWatcher.Dispose();
                _removeWatcher = null;
            }
        }
    }
}
