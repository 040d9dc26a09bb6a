/*
 * One choice in an enum picker: an integer value, its display text and a selection flag that
 * notifies bound views when it changes.
 */
using System.ComponentModel;

namespace DevComponents.WPF.Controls
{
    public class EnumPickerValue : INotifyPropertyChanged
    {
        private bool _IsSelected;

        public int Value { get; set; }
        public string DisplayName { get; set; }
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                // Only a real change raises PropertyChanged, so assigning the same value again
                // sends no notification.
                if (value != _IsSelected)
                {
                    _IsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local means a subscriber leaving between the null check and
            // the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null) handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
