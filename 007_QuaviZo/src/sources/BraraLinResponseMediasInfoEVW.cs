/*
 * A media-info record whose public fields carry the data, with read-only views over some of them
 * marked XmlIgnore so that XML serialization writes only the fields. The setters of these views
 * accept a value and discard it. Change notification is available through OnPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace QuaviZo.sources
{
    [Serializable]
    [System.Reflection.Obfuscation(Exclude = true)]
    public class BraraLinResponseMediasInfoEVW: INotifyPropertyChanged, IComparable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name, and does nothing when no handler is
        /// attached.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        [XmlIgnore]
        public DateTime maDate { get { return startD != null ? startD.GetValueOrDefault() : DateTime.MinValue; } set { } }

        [XmlIgnore]
        public string Diffuseur { get { return idTVT.ToString(); } set { } }

        [XmlIgnore]
        public string maFile { get { return filename; } set { } }

        /// <summary>
        /// Exposes param1 under this name and nothing more.
        /// </summary>
        [XmlIgnore]
        public string maErreur { get { return param1; } set { } }

        public int compteur = 0;
        public int idTVT = 0;
        public string Title = "";
        public string filename = "";
        public DateTime? startD = null;
        public DateTime? endD = null;
        public int maxCount = 0;
        public string param1 = "";
        public string param2 = "";
        public string param3 = "";
        public string param4 = "";
        /// <summary>
        /// Unlike the other public fields, this field is left out of the XML output.
        /// </summary>
        [XmlIgnore]
        public string diff = "";

        int IComparable.CompareTo(object obj)
        {
            BraraLinResponseMediasInfoEVW m = (BraraLinResponseMediasInfoEVW)obj;
            return 0;
        }

    }
}
