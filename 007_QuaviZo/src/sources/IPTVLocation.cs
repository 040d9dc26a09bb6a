/*
 * Holds one IPTV location for a WPF view. Its public fields carry the data that XmlSerializer
 * writes, while the XmlIgnore properties wrap them and raise PropertyChanged so bound controls
 * refresh. The client display strings are read through from the client object and their setters do
 * nothing. copy and compare work on the persisted fields and hand the client part to the client's
 * own copy and compare.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class IPTVLocation :  INotifyPropertyChanged
    {
        /// <summary>
        /// Gives "lastName firstName" from the client, or an empty string when client is null. Any
        /// value assigned is discarded.
        /// </summary>
        [XmlIgnore]
        public string clientName{ get{ if (client != null) { return client.lastName + " " + client.firstName; } else return "";} set { } }

        /// <summary>
        /// Returns the same text as clientName. The Name setter notifies clientName but never
        /// Name1, so a binding to Name1 is not refreshed by it.
        /// </summary>
        [XmlIgnore]
        public string Name1 { get { if (client != null) { return client.lastName + " " + client.firstName; } else return ""; } set { } }

        /// <summary>
        /// Reads client directly with no null check, so client must be set before this is read.
        /// </summary>
        [XmlIgnore]
        public string clientArrivalDate { get { return client.arrivalDate; } set { } } 
        [XmlIgnore]
        public string clientDepartureDate { get { return client.departureDate; } set { } }

        /// <summary>
        /// Returns the same list instance as Devices. Replacing the list notifies the view, but
        /// adding to or removing from it in place raises nothing.
        /// </summary>
        [XmlIgnore]
        public List<everyWhereDatas> DevicesWPF
        {
            get
            {
                return Devices;
            }
            set
            {
                Devices = value;
                OnPropertyChanged("DevicesWPF");
            }
        }

        [XmlIgnore]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                // After a rename, these notifications make a bound view re-read the client, device
                // and description values as well.
                OnPropertyChanged("Name");
                OnPropertyChanged("clientName");
                OnPropertyChanged("clientArrivalDate");
                OnPropertyChanged("clientDepartureDate");
                OnPropertyChanged("DevicesWPF");
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Assignments are ignored. The value changes only through the compteur field, which raises
        /// no notification.
        /// </summary>
        [XmlIgnore]
        public int Compteur
        {
            get
            {
                return compteur;
            }
            set
            {
                
            }
        }

        [XmlIgnore]
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
                OnPropertyChanged("Description");
            }
        }

        [XmlIgnore]
        public string ListDevices
        {
            get
            {
                return listDevices;
            }
            set
            {
                listDevices = value;
                OnPropertyChanged("ListDevices");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // The event is raised only when at least one handler is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public int compteur = 0;
        public string name = "";
        public string namePMS = "";
        public string description = "";
        public List<int> idDevices = new List<int>();
        public IPTVClient2 client = new IPTVClient2();

        /// <summary>
        /// This field and Devices are left out of XML, so a deserialized location starts with an
        /// empty string and an empty device list here.
        /// </summary>
        [XmlIgnore]
        public string listDevices = "";
        [XmlIgnore]
        public List<everyWhereDatas> Devices = new List<everyWhereDatas>();

        public IPTVLocation()
        {
        }

        /// <summary>
        /// compteur, listDevices and Devices are not carried over, so the copy has 0, an empty
        /// string and an empty list for them. Handlers attached to PropertyChanged are not copied
        /// either.
        /// </summary>
        public IPTVLocation copy()
        {
            IPTVLocation ip = new IPTVLocation();

            ip.name = name;
            ip.description = description;
            ip.namePMS = namePMS;
            ip.client = client.copy();
            ip.idDevices = new List<int>();
            if (idDevices.Count > 0)
            {
                for (int i = 0; i < idDevices.Count; i++)
                {
                    ip.idDevices.Add(idDevices[i]);
                }
            }
            return ip;
        }

        public bool compare(IPTVLocation ip)
        {
            if (ip.name != name) { return false; }
            if (ip.description != description) { return false; }
            

            if (ip.name != name) { return false; }
            if (ip.description != description) { return false; }
            if (ip.namePMS != namePMS) { return false; }
            // The device ids must match by position, so [1,2] and [2,1] compare unequal.
            if (ip.idDevices.Count != idDevices.Count) { return false; }
            if (ip.idDevices.Count > 0)
            {
                for (int i = 0; i < ip.idDevices.Count; i++)
                {
                    if (ip.idDevices[i] != idDevices[i]) { return false; }
                }
            }

            // This is reached only when every local field matches, so the result then depends on
            // the client comparison alone.
            return client.compare(ip.client);
        }
    }
}
