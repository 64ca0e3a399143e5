/*
 * Code-behind for one row of the file-transfer list, bound to a single storage item. Mouse clicks
 * and context-menu choices are turned into events that carry that item, and subscribers act on
 * them; the row itself transfers nothing. Renaming and folder creation go through the embedded
 * edit box. Its OK handler checks the text, then either raises an event or shows an error through
 * SetRenameOperationResult and reopens editing. Hover and menu handlers share the background and
 * text brushes, so the row stays highlighted while its context menu is open.
 */
using DcvWpf;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Services.Localization;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using TextBlock = System.Windows.Controls.TextBlock;

namespace WorkSpacesClient.Windows.UseCases.FileTransferUseCase;

public partial class FileTransferViewItem : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Each of these events is raised with the row's own item or the text the user typed; handlers
    /// elsewhere perform the actual work.
    /// </summary>
    public event EventHandler<IStorageObject> OpenFolderCommand;
    public event EventHandler<IStorageObject> DownloadCommand;
    public event EventHandler<IStorageObject> DeleteCommand;
    public event EventHandler<RenameEventArgs> RenameCommand;
    public event EventHandler<string> CreateFolderSubmitted;
    public event Action OnCreateFolderCancel;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// When true, confirming the edit box submits a new folder name through CreateFolderSubmitted,
    /// and cancelling raises OnCreateFolderCancel instead of ending a rename.
    /// </summary>
    internal bool creatingFolder;

    private IStorageObject item;
    private DownloadButtonVisibilityControl _downloadButtonVisibilityControl;

    private string _parentDirectoryPath;

    public string DisplayName
    {
        get { return item?.DisplayName; }
    }

    public FileTransferViewItem(IStorageObject item, bool isDownloadAllowed, string parentDirectoryPath)
    {
        // This goes through the property setter, which stores the backing field that the IsFile
        // assignment below relies on.
        DownloadButtonVisibility = new DownloadButtonVisibilityControl();
        DownloadButtonVisibility.IsDownloadAllowed = isDownloadAllowed;
        
        if (item != null)
        {
            _downloadButtonVisibilityControl.IsFile = item.IsFile;
        }

        // The data context is the storage item rather than this control, so XAML bindings resolve
        // against the item's own properties.
        base.DataContext = this.item = item;
        _parentDirectoryPath = parentDirectoryPath;
        InitializeComponent();
    }

    public DownloadButtonVisibilityControl DownloadButtonVisibility
    {
        get => _downloadButtonVisibilityControl;
        private set
        {
            _downloadButtonVisibilityControl = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DownloadButtonVisibility)));
        }
    }

    public string ParentDirectoryPath
    {
        get => _parentDirectoryPath;
        private set
        {
            _parentDirectoryPath = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ParentDirectoryPath)));
        }
    }

    public bool IsFile
    {
        get
        {
            if (item == null)
            {
                return false;
            }
            return item.IsFile;
        }
    }

    /// <summary>
    /// Opens the menu anchored to the clicked button with its pointer shown. Custom placement uses
    /// the popup's CustomPopupPlacementCallback, which ContextMenuPlacementCallback matches in
    /// signature.
    /// </summary>
    private void ItemButton_Click(object sender, RoutedEventArgs e)
    {
        contextMenu.IsOpen = true;
        contextMenu.PlacementTarget = (UIElement) sender;
        contextMenu.Placement = PlacementMode.Custom;
        contextMenuPointer.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Gives a localized file or folder label, a space, then the display name; with no item it
    /// returns an empty string.
    /// </summary>
    public override string ToString()
    {
        if (item != null)
        {
            return (item.IsFile ? LocalizedStrings.FILE_TRANSFER_FILE : LocalizedStrings.FILE_TRANSFER_FOLDER) + " " + item.DisplayName;
        }

        return "";
    }

    /// <summary>
    /// The automation name is rebuilt on each focus, so a screen reader hears the size label
    /// followed by the formatted byte count.
    /// </summary>
    private void SizeColumnEntry_GotKeyboardFocus(object sender, RoutedEventArgs e)
    {
        if (sender is TextBlock control)
        {
            AutomationProperties.SetName(control, LocalizedStrings.FILE_TRANSFER_SIZE + " " + SizeAndIsFileConverter.BytesToString(item.Size));
        }
    }

    private void TimestampColumnEntry_GotKeyboardFocus(object sender, RoutedEventArgs e)
    {
        if (sender is TextBlock control)
        {
            AutomationProperties.SetName(control, LocalizedStrings.FILE_TRANSFER_TIMESTAMP + " " + item.TimestampModified);
        }
    }

    /// <summary>
    /// Files are downloaded and folders are opened; the left-click handler and any external caller
    /// share this choice.
    /// </summary>
    public void OnFileTransferViewItemClicked()
    {
        if (item.IsFile)
        {
            DownloadCommand?.Invoke(this, item);
        }
        else
        {
            OpenFolderCommand?.Invoke(this, item);
        }
    }

    private void Grid_MouseEnter(object sender, MouseEventArgs e)
    {
        // While the name is being edited, hover colouring is skipped so the edit box keeps its own
        // look.
        if (!edit.IsEditingMode)
        {
            labelFilename.Foreground = (SolidColorBrush)FindResource("DarkBlue");
            edit.Foreground = labelFilename.Foreground;
        }
    }

    private void Grid_MouseLeave(object sender, MouseEventArgs e)
    {
        if (!edit.IsEditingMode)
        {
            labelFilename.Foreground = (SolidColorBrush)FindResource("Gray");
            edit.Foreground = labelFilename.Foreground;
        }
    }

    /// <summary>
    /// Clears any earlier error and resets the text colour; the create-folder cancel event is
    /// raised only if someone has subscribed.
    /// </summary>
    private void TextBoxWithCancelButton_OnCancel(object sender, EventArgs e)
    {
        Error.Visibility = Visibility.Collapsed;
        labelFilename.Foreground = (SolidColorBrush)FindResource("Gray");
        edit.Foreground = labelFilename.Foreground;

        if ((this.creatingFolder) && (OnCreateFolderCancel != null))
        {
            OnCreateFolderCancel();
        }
    }

    /// <summary>
    /// The UI changes run through the dispatcher, so this can be called from a non-UI thread.
    /// Setting IsEditingMode back to true makes the edit box refocus and select its text, so the
    /// user can correct the name.
    /// </summary>
    internal void SetRenameOperationResult(string error)
    {
        Dispatcher.Invoke(() =>
        {
            Error.Visibility = Visibility.Visible;
            Error.Text = error;
            edit.IsEditingMode = true;
        });

        try
        {
            var peer = UIElementAutomationPeer.FromElement(Error) ?? UIElementAutomationPeer.CreatePeerForElement(Error);
            peer.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
        }
        catch (Exception)
        {
            Log.Warning("Unable to raise automation event on live region");
        }
    }

    /// <summary>
    /// The edit box has already left editing mode when this runs. Leaving a rename unchanged does
    /// nothing. Empty text, or text with a character that Path.GetInvalidFileNameChars lists, shows
    /// the input error and reopens editing. Otherwise the name goes to CreateFolderSubmitted or
    /// RenameCommand.
    /// </summary>
    private void TextBoxWithCancelButton_OnOk(object sender, string e)
    {
        Error.Visibility = Visibility.Collapsed;

        if (!creatingFolder && e == item.DisplayName)
        {
            return;
        }

        if (string.IsNullOrEmpty(e) || e.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
        {
            try
            {
                var peer = UIElementAutomationPeer.FromElement(Error) ?? UIElementAutomationPeer.CreatePeerForElement(Error);
                peer.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
            }
            catch (Exception)
            {
                Log.Warning("Unable to raise automation event on live region");
            }
            
            SetRenameOperationResult(LocalizedStrings.FILE_TRANSFER_RENAME_INPUT_ERR);
            return;
        }

        if (creatingFolder)
        {
            CreateFolderSubmitted?.Invoke(this, e);
            return;
        }

        RenameCommand?.Invoke(this, new RenameEventArgs(item, e));
    }

    private void UserControl_MouseEnter(object sender, MouseEventArgs e)
    {
        Background = (SolidColorBrush)FindResource("PaleBlue");
    }

    /// <summary>
    /// The highlight is kept while the menu is open; ContextMenu_Closed clears it later if the
    /// pointer has left by then.
    /// </summary>
    private void UserControl_MouseLeave(object sender, MouseEventArgs e)
    {
        if (!contextMenu.IsOpen)
        {
            Background = (SolidColorBrush)FindResource("White");
        }
    }

    private void ContextMenu_Closed(object sender, EventArgs e)
    {
        if (!IsMouseOver)
        {
            Background = (SolidColorBrush)FindResource("White");
        }
    }

    /// <summary>
    /// Moves keyboard focus to the first visible action, open folder if shown, otherwise download,
    /// so keyboard users start inside the menu.
    /// </summary>
    private void ContextMenu_Opened(object sender, EventArgs e)
    {
        Dispatcher.Invoke(() => { if (openFolderButton.Visibility == Visibility.Visible) openFolderButton.Focus(); else downloadButton.Focus(); });
    }

    private void ContextMenu_OpenFolder_Click(object sender, RoutedEventArgs e)
    {
        contextMenu.IsOpen = false;
        OpenFolderCommand?.Invoke(this, item);
    }

    private void ContextMenu_Download_Click(object sender, RoutedEventArgs e)
    {
        contextMenu.IsOpen = false;
        DownloadCommand?.Invoke(this, item);
    }

    private void ContextMenu_Rename_Click(object sender, RoutedEventArgs e)
    {
        contextMenu.IsOpen = false;
        edit.IsEditingMode = true;
    }

    private void ContextMenu_Delete_Click(object sender, RoutedEventArgs e)
    {
        contextMenu.IsOpen = false;
    }

    /// <summary>
    /// Puts the popup's left edge 9 pixels short of right-aligning it with the target, and its top
    /// 10 pixels below the target's middle. Example: a 300×40 target and a 120-wide popup give x =
    /// 300 − 120 − 9 = 171 and y = 40 / 2 + 10 = 30.
    /// </summary>
    private CustomPopupPlacement[] ContextMenuPlacementCallback(Size popupSize, Size targetSize, Point offset)
    {
        var placement = new[] {new CustomPopupPlacement()};
        placement[0].Point = new Point(targetSize.Width - popupSize.Width - 9, targetSize.Height / 2 + 10);
        return placement;
    }

    /// <summary>
    /// A press with both buttons down is ignored. Left acts like a click on the item. Right opens
    /// the menu at the mouse point with its pointer arrow hidden.
    /// </summary>
    private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed && e.RightButton == MouseButtonState.Pressed)
        {
            return;
        }
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            OnFileTransferViewItemClicked();
        }
        else if (e.RightButton == MouseButtonState.Pressed)
        {
            contextMenu.IsOpen = true;
            contextMenu.Placement = PlacementMode.MousePoint;
            contextMenuPointer.Visibility = Visibility.Collapsed;
        }
    }

    private void Button_MouseEnter(object sender, MouseEventArgs e)
    {
        ((Button)sender).Foreground = (SolidColorBrush)FindResource("Blue");
    }

    private void Button_MouseLeave(object sender, MouseEventArgs e)
    {
        ((Button)sender).Foreground = (SolidColorBrush)FindResource("Gray");
    }

    /// <summary>
    /// A control which does not contain focusable elements can not handle the received focus
    /// so the signal is passed to the next control with tabIndex = 0 so that Tab navigation can proceed further. 
    /// Normally MoreOptions button should take focus so clicking Enter would display ContextMenu and focusable elements will be displayed.
    /// </summary>
    private void TextBlock_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        // Closing the menu before refocusing keeps it from holding focus while Tab moves on.
        contextMenu.IsOpen = false;
        Focus();
    }
}
