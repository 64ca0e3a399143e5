/*
 * Backs the proxy settings dialog. The presenter pushes stored settings in through SetData, the
 * bound properties edit a private State copy, and Save turns that copy back into a ProxySettings
 * sent to Presenter.SetData. SetData first records a snapshot of the incoming values, so IsChanged
 * can tell whether the edited State differs from it; every property setter re-raises IsChanged for
 * that reason. Validation runs outside this class: ShowValidationErrors stores the result, and the
 * IDataErrorInfo indexer flags the address and port fields it names.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;
using WorkSpacesClient.Common.UseCases.ProxyUseCase;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.Windows.UI;

namespace WorkSpacesClient.Windows.UseCases.ProxyUseCase
{
    public class ProxyViewModel
        : DialogViewModelBase<IProxyPresenterInput>, IProxyPresenterOutput, IDataErrorInfo
    {
        /// <summary>
        /// ValidationResult.Success is null, so this default means no errors; the indexer tests
        /// against it before reading MemberNames.
        /// </summary>
        private ValidationResult _validationResult = ValidationResult.Success;

        /// <summary>
        /// Holds the live, editable values; its members are plain fields so the setters can pass
        /// them by ref to SetProperty.
        /// </summary>
        private readonly State _state = new State();
        /// <summary>
        /// Baseline from the last SetData call. It stays null until then, and State.Equals returns
        /// false for null, so IsChanged reads true before any data arrives.
        /// </summary>
        private          State _initialState;

        /// <summary>
        /// Cancel closes the dialog without building or sending any settings.
        /// </summary>
        public RelayCommand CancelCommand { get; }
        public RelayCommand SaveCommand   { get; }

        public ProxyViewModel()
        {
            CancelCommand = new RelayCommand(CloseWindow);
            SaveCommand   = new RelayCommand(Save);
        }

        /// <summary>
        /// The three proxy mode flags are stored independently; setting one does not clear the
        /// other two, and Save resolves them by priority.
        /// </summary>
        public bool IsProxyDisabled
        {
            get => _state.isProxyDisabled;
            set
            {
                SetProperty(ref _state.isProxyDisabled, value);
                OnPropertyChanged(nameof(IsChanged));
            }
        }

        public bool IsSystemProxyEnabled
        {
            get => _state.isSystemProxyEnabled;
            set
            {
                SetProperty(ref _state.isSystemProxyEnabled, value);
                OnPropertyChanged(nameof(IsChanged));
            }
        }

        public bool IsCustomProxyEnabled
        {
            get => _state.isCustomProxyEnabled;
            set
            {
                SetProperty(ref _state.isCustomProxyEnabled, value);
                OnPropertyChanged(nameof(IsChanged));
            }
        }

        public string ProxyAddress
        {
            get => _state.proxyAddress;
            set
            {
                SetProperty(ref _state.proxyAddress, value);
                OnPropertyChanged(nameof(IsChanged));
            }
        }

        public string ProxyPort
        {
            get => _state.proxyPort;
            set
            {
                SetProperty(ref _state.proxyPort, value);
                OnPropertyChanged(nameof(IsChanged));
            }
        }

        public bool UseTCPOnlyForWSP
        {
            get => _state.useTCPOnlyForWSP;
            set
            {
                SetProperty(ref _state.useTCPOnlyForWSP, value);
                OnPropertyChanged(nameof(IsChanged));
            }
        }

        public bool UseProxyForWSPTCP
        {
            get => _state.useProxyForWSPTCP;
            set
            {
                SetProperty(ref _state.useProxyForWSPTCP, value);
                OnPropertyChanged(nameof(IsChanged));
            }
        }

        /// <summary>
        /// Recomputed on each read, so the setters only need to raise a notification, not store a
        /// flag.
        /// </summary>
        public bool IsChanged => !_state.Equals(_initialState);

        public void SetData(ProxySettings proxySettings)
        {
            // Drops errors from an earlier save so the indexer reports none for the fresh data.
            _validationResult = ValidationResult.Success;
            bool isProxyDisabled      = false;
            bool isSystemProxyEnabled = false;
            bool isCustomProxyEnabled = false;

            // Maps the single stored type onto the three mode flags, exactly one of which ends up
            // true.
            switch (proxySettings.ProxyType)
            {
                case ProxyType.None:
                    isProxyDisabled = true;
                    break;

                case ProxyType.System:
                    isSystemProxyEnabled = true;
                    break;

                // Any value other than None or System is shown as a custom proxy.
                case ProxyType.Custom:
                default:
                    isCustomProxyEnabled = true;
                    break;
            }

            // The baseline is built before the properties are assigned, so the IsChanged
            // notifications they raise already compare against the new data; after the last
            // assignment both States hold equal values and IsChanged is false.
            _initialState = new State
            {
                isProxyDisabled      = isProxyDisabled,
                isSystemProxyEnabled = isSystemProxyEnabled,
                isCustomProxyEnabled = isCustomProxyEnabled,
                proxyAddress         = proxySettings.ProxyAddress,
                proxyPort            = proxySettings.ProxyPort,
                useTCPOnlyForWSP     = proxySettings.UseTCPOnlyForWSP,
                useProxyForWSPTCP    = proxySettings.UseProxyForWSPTCP
            };

            // Assigning through the properties rather than _state raises change notifications, so
            // the bound controls refresh.
            IsProxyDisabled      = isProxyDisabled;
            IsSystemProxyEnabled = isSystemProxyEnabled;
            IsCustomProxyEnabled = isCustomProxyEnabled;
            ProxyAddress         = proxySettings.ProxyAddress;
            ProxyPort            = proxySettings.ProxyPort;
            UseTCPOnlyForWSP     = proxySettings.UseTCPOnlyForWSP;
            UseProxyForWSPTCP    = proxySettings.UseProxyForWSPTCP;
        }

        public void CloseWindow()
        {
            CloseDialog();
        }

        /// <summary>
        /// Address and port are copied whatever the mode, so a custom address is kept even when
        /// None or System is saved.
        /// </summary>
        public void Save()
        {
            ProxySettings proxySettings = new()
            {
                ProxyAddress = ProxyAddress,
                ProxyPort    = ProxyPort
            };

            // Priority is None, then Custom, then System: with IsProxyDisabled and
            // IsCustomProxyEnabled both true the result is None, and with all three false it falls
            // through to System.
            if (IsProxyDisabled)
            {
                proxySettings.ProxyType = ProxyType.None;
            }
            else if (IsCustomProxyEnabled)
            {
                proxySettings.ProxyType = ProxyType.Custom;
            }
            else
            {
                proxySettings.ProxyType = ProxyType.System;
            }

            proxySettings.UseTCPOnlyForWSP  = UseTCPOnlyForWSP;
            proxySettings.UseProxyForWSPTCP = UseProxyForWSPTCP;

            // Save does not close the dialog itself.
            Presenter.SetData(proxySettings);
        }

        /// <summary>
        /// Re-raising change notifications for the two fields makes the bindings query the
        /// IDataErrorInfo indexer again, which then reads the stored result.
        /// </summary>
        public void ShowValidationErrors(ValidationResult result)
        {
            _validationResult = result;

            OnPropertyChanged(nameof(ProxyAddress));
            OnPropertyChanged(nameof(ProxyPort));
        }

        public override string DialogTitle => LocalizedStrings.PROXY_DIALOG_TITLE;

        /// <summary>
        /// Returns a fixed "Error" text for any property named in the result's MemberNames and an
        /// empty string otherwise; the Success check also keeps a null result from being
        /// dereferenced.
        /// </summary>
        public string this[string columnName] =>
            _validationResult != ValidationResult.Success &&
            _validationResult.MemberNames.Contains(columnName)
                ? "Error"
                : string.Empty;

        /// <summary>
        /// No object-level error text; errors are reported per property through the indexer.
        /// </summary>
        public string Error => string.Empty;

        /// <summary>
        /// Snapshot of every editable value, compared field by field to tell whether the user
        /// changed anything.
        /// </summary>
        private class State
        {
            public bool   isProxyDisabled;
            public bool   isSystemProxyEnabled;
            public bool   isCustomProxyEnabled;
            public string proxyAddress;
            public string proxyPort;
            public bool   useTCPOnlyForWSP;
            public bool   useProxyForWSPTCP;

            public override bool Equals(object obj)
            {
                // A null or non-State argument never matches, which is what makes IsChanged true
                // while _initialState is null.
                if (!(obj is State other))
                {
                    return false;
                }

                // Strings compare by value, so typing the original address back makes IsChanged
                // false again.
                return isProxyDisabled == other.isProxyDisabled &&
                       isSystemProxyEnabled == other.isSystemProxyEnabled &&
                       isCustomProxyEnabled == other.isCustomProxyEnabled &&
                       proxyAddress == other.proxyAddress &&
                       proxyPort == other.proxyPort &&
                       useTCPOnlyForWSP == other.useTCPOnlyForWSP &&
                       useProxyForWSPTCP == other.useProxyForWSPTCP;
            }
        }
    }
}
