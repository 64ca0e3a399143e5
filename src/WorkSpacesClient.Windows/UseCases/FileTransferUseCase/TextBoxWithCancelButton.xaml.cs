/*
 * Text label that turns into an edit box for renaming. It reports the typed text through OnOk or
 * reports a cancel through OnCancel. Enter, or losing focus to anything but the cancel button,
 * confirms the text. Escape or the cancel button discards it. Turning editing mode on, from inside
 * or from a parent control, focuses the box and selects its text.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace WorkSpacesClient.Windows.UseCases.FileTransferUseCase;

public partial class TextBoxWithCancelButton : UserControl, INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;
    public event EventHandler OnCancel;
    public event EventHandler<string> OnOk;
    
    private bool isEditingMode;

    /// <summary>
    /// PropertyChanged is raised only on a real change, so setting the same value twice does not
    /// refocus the box.
    /// </summary>
    public bool IsEditingMode
    {
        get
        {
            return isEditingMode;
        }
        set
        {
            if (isEditingMode != value)
            {
                isEditingMode = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsEditingMode"));
                }
            }
        }
    }

    /// <summary>
    /// Defaults to an empty string.
    /// </summary>
    public static readonly DependencyProperty DisplayTextProperty =
    DependencyProperty.RegisterAttached("DisplayText", typeof(string), typeof(TextBoxWithCancelButton), new PropertyMetadata(""));

    public string DisplayText {
       get { return (string)GetValue(DisplayTextProperty); }
       set { SetValue(DisplayTextProperty, value); }
    }

    public TextBoxWithCancelButton()
    {
        InitializeComponent();
        IsEditingMode = false;

        // Subscribed after the initial false assignment, so construction never starts the focus
        // logic.
        PropertyChanged += TextBoxWithCancelButton_PropertyChanged;
    }

    private void TextBoxWithCancelButton_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "IsEditingMode" && IsEditingMode)
        {
            // The dispatcher runs this at ContextIdle, after pending layout, so the box is ready
            // to take focus when editing starts.
            Dispatcher.InvokeAsync(() =>
            {
                textBox.Focus();
                textBox.SelectAll();
            }, DispatcherPriority.ContextIdle);
        }
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        IsEditingMode = false;
        ChangesCancelled();
    }

    /// <summary>
    /// Both keys end editing before raising their event, so a handler can turn editing back on, as
    /// a failed rename does.
    /// </summary>
    private void TextBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (IsEditingMode)
        {
            if (e.Key == Key.Enter)
            {
                IsEditingMode = false;
                ChangesConfirmed();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                IsEditingMode = false;
                ChangesCancelled();
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// Focus moving to the cancel button is ignored so its click can cancel; any other loss of
    /// focus confirms the text.
    /// </summary>
    private void textBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        if (IsEditingMode)
        {
            if (e.NewFocus == cancelButton)
            {
                return;
            }

            IsEditingMode = false;
            ChangesConfirmed();
        }
    }

    private void ChangesConfirmed()
    {
        if (OnOk != null)
        {
            OnOk(this, textBox.Text);
        }
    }

    private void ChangesCancelled()
    {
        if (OnCancel != null)
        {
            OnCancel(this, new EventArgs());
        }
    }

    /// <summary>
    /// The long-text marker is shown when the label is wider than its grid, and updated on load and
    /// on every resize.
    /// </summary>
    private void UpdateTextLayout()
    {
        if (labelBox.ActualWidth > grid.ActualWidth)
        {
            tooLongSymbol.Visibility = Visibility.Visible;
        }
        else
        {
            tooLongSymbol.Visibility = Visibility.Collapsed;
        }
    }

    private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        UpdateTextLayout();
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        UpdateTextLayout();
    }
}
