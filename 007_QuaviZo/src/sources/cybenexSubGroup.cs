/*
 * Holds one invoice row (invoice, client, client code, quantity, removed flag, date), raises
 * PropertyChanged whenever a property setter runs, and orders rows by invoice text through
 * IComparable. The public lowercase fields carry the data for XML serialization while their
 * PascalCase wrappers are XmlIgnore'd, so writing a field directly skips notification.
 */
using System;
using System.ComponentModel;

namespace QuaviZo.sources
{
    public class cybenexSubGroup : INotifyPropertyChanged, IComparable
    {
        public string facture = "";
        public string client = "";
        public string codeClient = "";
        public int quantite = 0;
        public bool iremoved = false;
        public DateTime dt = new DateTime(1900, 1, 1);

        /// <summary>
        /// XmlIgnore keeps each wrapper from serializing the same value a second time next to its
        /// public field.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IRemoved { get { return iremoved; } set { iremoved = value; OnPropertyChanged("IRemoved"); } }


        [System.Xml.Serialization.XmlIgnore]
        public string Facture { get { return facture; } set { facture = value; OnPropertyChanged("Facture"); } }


        [System.Xml.Serialization.XmlIgnore]
        public int Quantite { get { return quantite; } set { quantite = value; OnPropertyChanged("Quantite"); } }


        [System.Xml.Serialization.XmlIgnore]
        public string Client { get { return client; } set { client = value; OnPropertyChanged("Client"); } }


        [System.Xml.Serialization.XmlIgnore]
        public string CodeClient { get { return codeClient; } set { codeClient = value; OnPropertyChanged("CodeClient"); } }


        [System.Xml.Serialization.XmlIgnore]
        public DateTime Dt { get { return dt; } set { dt = value; OnPropertyChanged("Dt"); } }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised only when a handler is subscribed, and the name passed must match
        /// the property for bound views to refresh it.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

        }


        /// <summary>
        /// Explicit interface implementation, so CompareTo is reachable only through an IComparable
        /// reference, such as the one used by a default sort.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            cybenexSubGroup other = (cybenexSubGroup)obj;
            // Culture-aware text order, so "10" sorts before "9". A null invoice sorts first; a
            // null or non-cybenexSubGroup argument throws.
            return (String.Compare(facture, other.facture));
        }


    }
}
