/*
 * Holds one monitor as a selectable item with a description, the wrapped monitor and a number.
 * IsSelected and IsEnabled raise PropertyChanged only when their value actually changes, so bound
 * views refresh without redundant notifications.
 */
using System.ComponentModel;

namespace WorkSpacesClient.Windows.WindowManager
{
    public class MonitorCanvasItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Description { get; private set; }
        public MonitorWrapper Monitor { get; private set; }
        public int Number { get; private set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Assigning the current value is a no-op: no field write and no event.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    // With no subscribers the event is null, so the change is stored silently.
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
                }
            }
        }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("IsEnabled"));
                }
            }
        }

        public MonitorCanvasItem(string description, MonitorWrapper monitor, int number)
        {
            Description = description;
            Monitor = monitor;
            Number = number;
            // Backing fields are set directly so construction raises no events; every item starts
            // enabled and unselected.
            _isEnabled = true;
            _isSelected = false;
        }
    }
}
