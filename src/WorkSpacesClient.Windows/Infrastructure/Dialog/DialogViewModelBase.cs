/*
 * Base for dialog view models that keeps the dialog title in step with the current language and
 * reports when the dialog window closes. It subscribes to localization changes on construction and
 * again when a window is attached, removing the handler first so only one stays. When the window
 * closes, it unsubscribes and raises OnDialogWindowClosed.
 */
using System;
using System.ComponentModel;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Services.Localization;

namespace WorkSpacesClient.Windows.Infrastructure.Dialog
{
    public abstract class DialogViewModelBase<TPresenterInput> : WindowsViewModelBase<TPresenterInput>
        where TPresenterInput : class
    {
        public abstract string DialogTitle { get; }
        private IDialogWindow _dialogWindow;

        public event EventHandler OnDialogWindowClosed;

        protected DialogViewModelBase() : base()
        {
            LocalizedStrings.LocalizationManager.PropertyChanged += OnLanguageChanged;
        }

        protected virtual void OnLanguageChanged(object sender, PropertyChangedEventArgs e)
        {
            // Does nothing until a window has been attached.
            _dialogWindow?.SetTitle(DialogTitle);
        }

        public virtual void SetDialogWindow(IDialogWindow window)
        {
            _dialogWindow = window;
            // a view model shown again (a single instance) follows the language again
            LocalizedStrings.LocalizationManager.PropertyChanged -= OnLanguageChanged;
            LocalizedStrings.LocalizationManager.PropertyChanged += OnLanguageChanged;
            if (window is DialogWindow dialogWindow)
            {
                // Removing first keeps a single Closed handler if the same window is set more than
                // once.
                dialogWindow.Closed -= DialogWindow_Closed;
                dialogWindow.Closed += new EventHandler(DialogWindow_Closed);
            }
        }

        private void DialogWindow_Closed(object sender, EventArgs e)
        {
            LocalizedStrings.LocalizationManager.PropertyChanged -= OnLanguageChanged;
            // Trigger the event to notify the presenter
            OnDialogWindowClosed?.Invoke(sender, e);
        }

        protected void CloseDialog()
        {
            // SetDialogWindow must have been called first; otherwise _dialogWindow is null.
            _dialogWindow.CloseWindow();
        }
    }
}
