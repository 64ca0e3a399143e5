/*
 * Shows the idle-disconnect warning as a dialog with a live countdown. SetRemainingTime stores a
 * number of seconds, writes the localized message and starts a one-second DispatcherTimer. Each
 * tick lowers the count and rewrites IdleDisconnectTimeoutText, whose setter raises the change
 * notification that refreshes the bound view. The title comes from the localized strings, and the
 * two error callbacks of the presenter output contract do nothing here.
 */
using System;
using System.Windows.Threading;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.Common.UseCases.IdleDisconnectTimeout;
using WorkSpacesClient.Common.Services.Localization;

namespace WorkSpacesClient.Windows.UseCases.IdleDisconnectTimeout
{
    internal class IdleDisconnectTimeoutViewModel : DialogViewModelBase<IIdleDisconnectTimeoutPresenterInput>, IIdleDisconnectTimeoutPresenterOutput
    {
        private int _remainingTime;
        private DispatcherTimer _timer;

        private string _idleDisconnectTimeoutText;
        public string IdleDisconnectTimeoutText
        {
            get => _idleDisconnectTimeoutText;
            set
            {
                _idleDisconnectTimeoutText = value;
                OnPropertyChanged(nameof(IdleDisconnectTimeoutText));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
        }

        public override string DialogTitle => LocalizedStrings.IDLE_DISCONNECT_TIMEOUT_TITLE;

        void Common.Infrastructure.IUiPresenterOutputBase.ShowErrorWithoutRetry(string localizedMessage)
        {
        }

        void Common.Infrastructure.IUiPresenterOutputBase.ShowErrorWithRetry(string localizedMessage)
        {
        }

        public void SetRemainingTime(int remainingTime)
        {
            _remainingTime = remainingTime;
            ShowIdleDisconnectWarning();
        }

        public void ShowIdleDisconnectWarning()
        {
            IdleDisconnectTimeoutText = string.Format(LocalizedStrings.IDLE_DISCONNECT_TIMEOUT_SECONDS_MESSAGE, _remainingTime);
            _timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            _timer.Tick += CountDownTimer_Tick;
            _timer.Start();
        }

        /// <summary>
        /// Starting from 5, the ticks show 4, 3, 2 and then 1, and the timer stops on the tick that
        /// reaches 1, so the text never shows 0; a start value of 1 or less stops after a single
        /// tick.
        /// </summary>
        public void CountDownTimer_Tick(object sender, EventArgs e)
        {
            _remainingTime--;
            IdleDisconnectTimeoutText = string.Format(LocalizedStrings.IDLE_DISCONNECT_TIMEOUT_SECONDS_MESSAGE, _remainingTime);
            if (_remainingTime <= 1)
            {
                _timer.Stop();
            }
        }
    }
}
