/*
 * Holds two flags that a download button's visibility binds to: whether the selection is a file,
 * and whether downloading is allowed.
 */
using System.ComponentModel;

namespace WorkSpacesClient.Windows.UseCases.FileTransferUseCase
{
    public class DownloadButtonVisibilityControl : INotifyPropertyChanged
    {
        bool _isFile = false;
        bool _isDownloadAllowed = false;
        public bool IsFile
        {
            get
            {
                return _isFile;
            }
            set
            {
                _isFile = value;
                // The event is raised on every assignment, even when the value is unchanged, so
                // bindings re-evaluate each time.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsFile"));
            }
        }
        public bool IsDownloadAllowed
        {
            get
            {
                return _isDownloadAllowed;
            }
            set
            {
                _isDownloadAllowed = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsDownloadAllowed"));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
