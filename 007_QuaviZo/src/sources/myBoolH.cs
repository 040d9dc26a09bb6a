/*
 * Holds six integer values, all starting at zero, and raises PropertyChanged after each one is set
 * so that anything listening to an instance learns the new value; the name passed to the event
 * matches the property's own name.
 */
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows;
using System.Security.Cryptography;

namespace QuaviZo.sources
{
    public class myBoolH : INotifyPropertyChanged
    {
        private int heure1 = 0;
        public int Heure1
        {
            get { return heure1; }
            set
            {
                // The event fires on every assignment, including one that stores the same value
                // again.
                heure1 = value;
                OnPropertyChanged("Heure1");
            }
        }

        private int heure2 = 0;
        public int Heure2
        {
            get { return heure2; }
            set
            {
                heure2 = value;
                OnPropertyChanged("Heure2");
            }
        }

        private int heure3 = 0;
        public int Heure3
        {
            get { return heure3; }
            set
            {
                heure3 = value;
                OnPropertyChanged("Heure3");
            }
        }

        private int heure4 = 0;
        public int Heure4
        {
            get { return heure4; }
            set
            {
                heure4 = value;
                OnPropertyChanged("Heure4");
            }
        }

        private int heure5 = 0;
        public int Heure5
        {
            get { return heure5; }
            set
            {
                heure5 = value;
                OnPropertyChanged("Heure5");
            }
        }

        private int heure6 = 0;
        public int Heure6
        {
            get { return heure6; }
            set
            {
                heure6 = value;
                OnPropertyChanged("Heure6");
            }
        }

        /// <summary>
        /// Stays null until a handler subscribes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the call does nothing, so setters work before anything
            // subscribes.
            if (PropertyChanged != null)
            {
                // Passes this instance as sender so a handler can read the changed property from
                // it.
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
