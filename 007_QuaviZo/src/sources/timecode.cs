using System.ComponentModel;

namespace QuaviZo.sources
{
    /// <summary>
    /// A time value (TC, in milliseconds) shown and edited by the properties pages, with the
    /// "play once" flag bound next to it.
    /// </summary>
    public class timecode : INotifyPropertyChanged
    {
        private int _tc = 0;
        private bool _myBool = false;

        public int TC { get { return _tc; } set { _tc = value; OnPropertyChanged("TC"); } }
        public bool myBool { get { return _myBool; } set { _myBool = value; OnPropertyChanged("myBool"); } }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>The id of the item a properties page shows, with its thumbnail bound to it.</summary>
    public class newThumb : INotifyPropertyChanged
    {
        private int _tc = 0;

        public int TC { get { return _tc; } set { _tc = value; OnPropertyChanged("TC"); } }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
