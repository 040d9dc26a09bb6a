/*
 * Defines the data records of an IPTV setup: channels, DRM entries, channel groups, session
 * groups, tariffs, genres, languages, client sessions, countries and devices, laid out for
 * XmlSerializer and for WPF binding. Each record keeps its data in public fields, which
 * XmlSerializer writes. The [XmlIgnore] properties wrap those fields and, in most classes, raise
 * PropertyChanged so bindings refresh. Most records offer copy, which builds a new instance from
 * the saved fields, and compare, which checks fields one by one so callers can snapshot a record
 * and detect edits. Channels and genres pack several numbered texts into one string of the form
 * "key,value;key,value", read by getArgument and rebuilt by modifieArgument.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.Windows.Media.Imaging;
using System.Security.Cryptography;
using DevExpress.Xpf.Docking;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace QuaviZo.sources
{
    /// <summary>
    /// A channel entry. The public fields hold what is saved, the properties notify bindings, and
    /// thumbnail turns logo into an image through the App. Instances sort by number through
    /// IComparable.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class IPTVChannel : INotifyPropertyChanged, IComparable
    {
        /// <summary>
        /// Reference to the running App, set in the constructor; [XmlIgnore] keeps it out of the
        /// saved XML. It is null when Application.Current is not an App.
        /// </summary>
        [XmlIgnore]
        public App myApp;
        public int compteur = 0;
        /// <summary>
        /// Unlike Number or Name, the Compteur setter raises no PropertyChanged, so a view bound to
        /// it does not refresh when it changes.
        /// </summary>
        [XmlIgnore]
        public int Compteur
        {
            get { return compteur; }
            set { compteur = value; }
        }
        public int number = 0;
        public string name = "";
        public string logo = "";
        public int category = 0;
        public int drm = 0;
        public string title = "";
        public string description = "";
        public int audioChannel = 0;
        public string url = "";
        public bool protectedChannel = false;
        /// <summary>
        /// The [XmlIgnore] properties only wrap fields that XmlSerializer already writes; without
        /// the attribute the serializer would write both the field and the property.
        /// </summary>
        [XmlIgnore]
        public bool ProtectedChannel
        {
            get { return protectedChannel; }
            set { protectedChannel = value; OnPropertyChanged("ProtectedChannel"); }
        }
        [XmlIgnore]
        public int Number
        {
            get { return number; }
            set { number = value; OnPropertyChanged("Number"); }
        }
        [XmlIgnore]
        public int Category
        {
            get { return this.category; }
            set { this.category = value; OnPropertyChanged("Category"); }
        }
        [XmlIgnore]
        public int Drm
        {
            get { return drm; }
            set { drm = value; OnPropertyChanged("Drm"); }
        }
        [XmlIgnore]
        public string Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }
        [XmlIgnore]
        public string Url
        {
            get { return url; }
            set { url = value; OnPropertyChanged("Url"); }
        }
        /// <summary>
        /// Description sur le canal
        /// </summary>
        [XmlIgnore]
        public string Description
        {
            get { return description; }
            // Raising Description0 as well makes bindings re-read the slot-1 text, which is
            // computed from description.
            set { description = value; OnPropertyChanged("Description"); OnPropertyChanged("Description0"); }
        }
        [XmlIgnore]
        public string Title
        {
            get { return title; }
            set { title = value; OnPropertyChanged("Title"); OnPropertyChanged("Title0"); }
        }
        /// <summary>
        /// Read-only view of slot 1 of description, extracted by getArgument: for description
        /// "1,News;2,Info" it returns "News". The setter discards its value.
        /// </summary>
        [XmlIgnore]
        public string Description0
        {
            get { return getArgument(description, 1); }
            set { }
        }
        [XmlIgnore]
        public string Title0
        {
            // Same as Description0 but on title: for "1,Evening;2,Soir" it returns "Evening".
            get { return getArgument(title, 1); }
            set { }
        }
        /// <summary>
        /// XMLId has no property wrapper and no [XmlIgnore], so it is saved, but changing it
        /// notifies no binding.
        /// </summary>
        public string XMLId = "";
        /// <summary>
        /// categoryC and drmC are display texts that are not saved; their properties are read-only,
        /// so they can only be filled by writing the fields directly.
        /// </summary>
        [XmlIgnore]
        public string categoryC = "";
        [XmlIgnore]
        public string CategoryC
        {
            get { return categoryC; }
            set { }
        }
        [XmlIgnore]
        public string drmC = "";
        [XmlIgnore]
        public string DrmC
        {
            get { return drmC; }
            set { }
        }

        /// <summary>
        /// Selection state for the UI only: it is not saved, not copied and not part of compare.
        /// </summary>
        [XmlIgnore]
        public bool selected = false;
        [XmlIgnore]
        public bool Selected
        {
            get { return selected; }
            set { selected = value; OnPropertyChanged("Selected"); }
        }
        [XmlIgnore]
        public string Logo
        {
            get { return logo; }
            // Raising thumbnail as well makes an image bound to the channel reload from the new
            // logo.
            set { logo = value; OnPropertyChanged("Logo"); OnPropertyChanged("thumbnail"); }
        }
        /// <summary>
        /// Builds the logo path under BraraLinDir\IPTV\logos. Modes 1 and 2 use a URL-style path
        /// with forward slashes and spaces written as %20. The file is resolved through
        /// downloadEnCache, which fills resultat with the address actually loaded.
        /// </summary>
        [XmlIgnore]
        public ImageSource thumbnail
        {
            // Computed on every read, so each binding refresh goes through downloadEnCache again;
            // any exception is logged and the getter returns a null image.
            get
            {
                string adresse;
                string resultat;
                Uri fileNameUri;
                try
                {
                    adresse = logo;
                    // In modes 1 and 2 the path is written as a URL: backslashes become slashes
                    // and spaces become %20, so a logo "My Logo.png" ends as
                    // .../IPTV/logos/My%20Logo.png. Other modes join a Windows path with
                    // backslashes.
                    if (myApp.TVT.modeServer == 1 || myApp.TVT.modeServer == 2)
                    {
                        adresse = myApp.TVT.BraraLinDir + "/IPTV/logos/" + adresse;
                        adresse = adresse.Replace('\\', '/');
                        adresse = adresse.Replace(" ", "%20");
                    }
                    else
                    {
                        adresse = myApp.TVT.BraraLinDir + "\\IPTV\\logos\\" + adresse;
                    }
                    resultat = "";
                    // downloadEnCache writes the address to load into resultat through ref;
                    // resultat starts empty before the call.
                    myApp.downloadEnCache(adresse, ref resultat, false);
                    fileNameUri = new Uri(resultat, UriKind.RelativeOrAbsolute);
                    return new BitmapImage(fileNameUri);
                }
                catch
                {
                    myApp.TVT.AjouteDebug("MediaItems error1");
                }
                return null;
            }
            set
            {
                // The setter ignores its value and only raises the change notification, so
                // assigning anything forces bound images to reload.
                OnPropertyChanged("thumbnail");
            }
        }


        /// <summary>
        /// Event implementation
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The OnPropertyChanged method that sends out the notification to the binding target that the Title has been updated.
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            // PropertyChanged is null while nothing is subscribed, so the check avoids a
            // NullReferenceException when no view is bound.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            }
        }

        /// <summary>
        /// Chaine TV
        /// </summary>
        public IPTVChannel()
        {
            // Application.Current as App yields null when there is no running application or it is
            // not an App.
            myApp = Application.Current as App;
        }

        /// <summary>
        /// Copies the saved fields only. myApp comes from the new instance's constructor, while
        /// selected, categoryC and drmC keep their defaults. Strings are shared references; being
        /// immutable, they cannot be changed through the copy.
        /// </summary>
        public IPTVChannel copy()
        {
            IPTVChannel ip = new IPTVChannel();
            ip.compteur = this.compteur;
            ip.number = this.number;
            ip.name = this.name;
            ip.logo = this.logo;
            ip.category = this.category;
            ip.drm = this.drm;
            ip.title = this.title;
            ip.description = this.description;
            ip.audioChannel = this.audioChannel;
            ip.url = this.url;
            ip.protectedChannel = this.protectedChannel;
            ip.XMLId = this.XMLId;
            return ip;
        }

        /// <summary>
        /// Orders channels by number ascending, so sorting places channel 1 before channel 2. obj
        /// must be an IPTVChannel, since the cast throws for any other type.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            IPTVChannel c = (IPTVChannel)obj;
            if (c.number > number) return -1;
            else if (c.number < number) return 1;
            else return 0;
        }

        /// <summary>
        /// Field-by-field equality over the saved fields, returning false at the first difference;
        /// strings are compared by value with !=.
        /// </summary>
        public bool compare(IPTVChannel ip)
        {
            if (ip.compteur != compteur) return false;
            if (ip.number != number) return false;
            if (ip.name != name) return false;
            if (ip.logo != logo) return false;
            if (ip.category != this.category) return false;
            if (ip.title != title) return false;
            if (ip.description != description) return false;
            if (ip.audioChannel != audioChannel) return false;
            if (ip.url != url) return false;
            if (ip.protectedChannel != protectedChannel) return false;
            if (ip.XMLId != XMLId) return false;
            return true;
        }

        /// <summary>
        /// Reads the value stored under key num in a string shaped "key,value;key,value", with keys
        /// in ascending order. Example: for "1,Hello;2,World" and num 2, the first pass parses key
        /// 1 and moves deb to the ';' at index 7; the second pass parses key 2 at index 8, finds no
        /// further ';' and returns the rest, "World".
        /// </summary>
        public string getArgument(string source, int num)
        {
            int deb = -1, pos = -1, num1 = -1;
            // A null or empty source holds no slots, so every key is reported as empty.
            if (source == null || source == "") return "";
            while (true)
            {
                // deb marks the ';' before the current pair (-1 for the first one), so the key
                // runs from deb+1 up to the next ','.
                pos = source.IndexOf(',', deb + 1);
                if (pos == -1) return "";
                string s1 = source.Substring(deb + 1, pos - deb - 1);
                // A key that is not a whole number makes int.Parse throw; nothing in this method
                // catches it.
                num1 = int.Parse(s1);
                // Keys are expected in ascending order: once a larger key is seen the search
                // stops, so "2,B;1,A" never yields key 1.
                if (num1 > num) return "";
                if (num1 == num)
                {
                    // The value ends at the next ';', or at the end of the string for the last
                    // pair, so a value that itself holds ';' is cut at that character.
                    deb = source.IndexOf(';', pos + 1);
                    if (deb == -1)
                    {
                        return source.Substring(pos + 1);
                    }
                    return source.Substring(pos + 1, deb - pos - 1);
                }
                deb = source.IndexOf(';', pos + 1);
                // No ';' after a non-matching pair means it was the last one, so the key is
                // absent.
                if (deb == -1)
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Rewrites slot num of source to val while keeping the other slots from 1 to numMax. It
        /// reads every slot with getArgument, replaces one, and rebuilds in ascending key order,
        /// dropping empty slots. Example: source "2,B", numMax 10, num 1, val "A" gives "1,A;2,B";
        /// val "" instead removes slot 1 and gives "2,B". Keys above numMax are lost in the
        /// rebuild.
        /// </summary>
        public string modifieArgument(string source, int numMax, int num, string val)
        {
            int i;
            string sortie = "";
            List<string> lVal = new List<string>();
            // Every slot from 1 to numMax is read first, so a key missing from source becomes an
            // empty entry that the rebuild skips.
            for (i = 0; i < numMax; i++)
            {
                lVal.Add(getArgument(source, i + 1));
            }
            // An out-of-range num changes no slot, but the string is still rebuilt, which drops
            // empty slots and keys above numMax.
            if (num > 0 && num <= numMax)
            {
                num--;
                // null is stored as empty, which the rebuild below treats as removing the slot.
                if (val == null) val = "";
                lVal[num] = val;
            }

            for (i = 0; i < numMax; i++)
            {
                if (lVal[i] != "")
                {
                    sortie = addArgument(sortie, i + 1, lVal[i]);
                }
            }
            return sortie;
        }

        // ajoute un argument
        public string addArgument(string source, int num, string arg)
        {
            // Appends without checking order or duplicates, so callers must add keys in ascending
            // order for getArgument to find them; an empty or null arg leaves source unchanged.
            // Example: addArgument("1,A", 2, "B") gives "1,A;2,B".
            if (source == null) source = "";

            if (arg == null || arg == "") return source;
            else if (source == "") return source + num.ToString() + "," + arg;
            else return source + ";" + num.ToString() + "," + arg;
        }
    }

    /// <summary>
    /// A DRM entry with a name, a type and a URL. Its setters raise no PropertyChanged, so bound
    /// views do not refresh on change. Entries sort by name.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class IPTVDRM : INotifyPropertyChanged, IComparable
    {
        [XmlIgnore]
        public App myApp;
        public int compteur = 0;
        public string name = "";
        public string type = "";
        public string url = "";

        [XmlIgnore]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        [XmlIgnore]
        public string Compteur
        {
            // Compteur is exposed as text. The setter parses it and keeps the old value when
            // parsing fails, so "12" sets 12, while "abc" or null leaves compteur as it was.
            get { return compteur.ToString(); }
            set { try { compteur = int.Parse(value); } catch { } }
        }
        [XmlIgnore]
        public string Type
        {
            get { return type; }
            set { type = value; }
        }
        [XmlIgnore]
        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        /// <summary>
        /// Event implementation
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The OnPropertyChanged method that sends out the notification to the binding target that the Title has been updated.
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            }
        }

        public IPTVDRM()
        {
            myApp = Application.Current as App;
        }

        int IComparable.CompareTo(object obj)
        {
            IPTVDRM c = (IPTVDRM)obj;
            // String.Compare orders by the current culture and sorts a null name before any
            // non-null one.
            return String.Compare(name, c.name);
        }

        public bool compare(IPTVDRM ip)
        {
            // Equality over all four saved fields, stopping at the first difference.
            if (ip.name != name) return false;
            if (ip.compteur != compteur) return false;
            if (ip.type != type) return false;
            if (ip.url != url) return false;
            return true;
        }
    }



    /// <summary>
    /// A named group of channels. channelIDs is the saved list of channel identifiers, while
    /// IPTVChannels holds channel objects for use at run time and is neither saved nor copied.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    /// <summary>
    /// Groupe de chaines enregistrée sur le serveur
    /// </summary>
    public class IPTVChannelGroup : INotifyPropertyChanged
    {
        public int compteur = 0;
        [XmlIgnore]
        public int Compteur
        {
            get { return compteur; }
            set { compteur = value; }
        }
        public int number = 0;
        public string name = "";
        /// <summary>
        /// Saved list of channel ids; copy and compare work on these ids, not on IPTVChannels.
        /// </summary>
        public ObservableCollection<int> channelIDs = new ObservableCollection<int>();

        [XmlIgnore]
        public int Number
        {
            get { return number; }
            set { number = value; OnPropertyChanged("Number"); }
        }
        [XmlIgnore]
        public string Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }

        [XmlIgnore]
        public ObservableCollection<IPTVChannel> IPTVChannels = new ObservableCollection<IPTVChannel>();

        [XmlIgnore]
        public bool selected = false;
        [XmlIgnore]
        public bool Selected
        {
            get { return selected; }
            set { selected = value; OnPropertyChanged("Selected"); }
        }


        /// <summary>
        /// Event implementation
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The OnPropertyChanged method that sends out the notification to the binding target that the Title has been updated.
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            }
        }
        public IPTVChannelGroup()
        {
        }

        public IPTVChannelGroup copy()
        {
            // The ids are copied into a new collection, so editing the copy's list leaves this one
            // untouched; IPTVChannels and selected are not copied.
            IPTVChannelGroup ip = new IPTVChannelGroup();
            ip.compteur = this.compteur;
            ip.number = this.number;
            ip.name = this.name;
            if (channelIDs.Count > 0)
            {
                for (int i = 0; i < channelIDs.Count; i++)
                {
                    ip.channelIDs.Add(channelIDs[i]);
                }
            }
            return ip;
        }

        /// <summary>
        /// comparaison de 2 groupes, retourne true s'il sont identiques
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public bool compare(IPTVChannelGroup ip)
        {
            // Order matters: after the counts match, the lists are checked position by position,
            // so ids [1,2] and [2,1] compare as different.
            if (ip.compteur != compteur) return false;
            if (ip.number != number) return false;
            if (ip.name != name) return false;
            if (ip.channelIDs.Count != channelIDs.Count) return false;
            for (int i = 0; i < channelIDs.Count; i++)
            {
                if (ip.channelIDs[i] != channelIDs[i]) return false;
            }
            return true;
        }
    }


    /// <summary>
    /// A named group of sessions with an integer typeEnvoi and the saved list sessionIDs; copy and
    /// compare follow the same pattern as IPTVChannelGroup.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class IPTVGroup : INotifyPropertyChanged
    {
        public int compteur = 0;
        [XmlIgnore]
        public int Compteur
        {
            get { return compteur; }
            set { compteur = value; }
        }
        public int number = 0;
        public string name = "";
        public int typeEnvoi = 0;
        public ObservableCollection<int> sessionIDs = new ObservableCollection<int>();

        [XmlIgnore]
        public int Number
        {
            get { return number; }
            set { number = value; OnPropertyChanged("Number"); }
        }
        [XmlIgnore]
        public string Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }


        [XmlIgnore]
        public bool selected = false;
        [XmlIgnore]
        public bool Selected
        {
            get { return selected; }
            set { selected = value; OnPropertyChanged("Selected"); }
        }


        /// <summary>
        /// Event implementation
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The OnPropertyChanged method that sends out the notification to the binding target that the Title has been updated.
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            }
        }
        public IPTVGroup()
        {
        }

        public IPTVGroup copy()
        {
            // The session ids go into a fresh collection, so the lists of the copy and of the
            // source object can change independently.
            IPTVGroup ip = new IPTVGroup();
            ip.compteur = this.compteur;
            ip.number = this.number;
            ip.name = this.name;
            ip.typeEnvoi = this.typeEnvoi;
            if (sessionIDs.Count > 0)
            {
                for (int i = 0; i < sessionIDs.Count; i++)
                {
                    ip.sessionIDs.Add(sessionIDs[i]);
                }
            }
            return ip;
        }

        /// <summary>
        /// comparaison de 2 groupes, retourne true s'il sont identiques
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public bool compare(IPTVGroup ip)
        {
            if (ip.compteur != compteur) return false;
            if (ip.number != number) return false;
            if (ip.name != name) return false;
            if (ip.typeEnvoi != typeEnvoi) return false;
            // Checking the counts first keeps the index loop within both lists.
            if (ip.sessionIDs.Count != sessionIDs.Count) return false;
            for (int i = 0; i < sessionIDs.Count; i++)
            {
                if (ip.sessionIDs[i] != sessionIDs[i]) return false;
            }
            return true;
        }
    }


    /// <summary>
    /// A tariff with a name, a description and an amount, plus the saved ids of the channel groups
    /// it covers. Its IPTVChannels field holds IPTVChannelGroup objects, not channels, and is not
    /// saved.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class IPTVTariff : INotifyPropertyChanged
    {
        public int compteur = 0;
        [XmlIgnore]
        public int Compteur
        {
            get { return compteur; }
            set { compteur = value; }
        }
        public int number = 0;
        public string name = "";
        public string description = "";
        /// <summary>
        /// The amount is kept as text, so no numeric format is imposed on it here.
        /// </summary>
        public string amount = "";
        public ObservableCollection<int> channelGroupIDs = new ObservableCollection<int>();

        [XmlIgnore]
        public int Number
        {
            get { return number; }
            set { number = value; OnPropertyChanged("Number"); }
        }
        [XmlIgnore]
        public string Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }
        [XmlIgnore]
        public string Amount
        {
            get { return amount; }
            set { amount = value; OnPropertyChanged("Amount"); }
        }

        [XmlIgnore]
        public string Description
        {
            get { return description; }
            set { description = value; OnPropertyChanged("Description"); }
        }

        [XmlIgnore]
        public ObservableCollection<IPTVChannelGroup> IPTVChannels = new ObservableCollection<IPTVChannelGroup>();


        /// <summary>
        /// Event implementation
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The OnPropertyChanged method that sends out the notification to the binding target that the Title has been updated.
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            }
        }
        public IPTVTariff()
        {
        }

        public IPTVTariff copy()
        {
            // channelGroupIDs is copied into a new collection; the group objects in IPTVChannels
            // are not copied.
            IPTVTariff ip = new IPTVTariff();
            ip.compteur = this.compteur;
            ip.number = this.number;
            ip.name = this.name;
            ip.description = this.description;
            ip.amount = this.amount;
            if (channelGroupIDs.Count > 0)
            {
                for (int i = 0; i < channelGroupIDs.Count; i++)
                {
                    ip.channelGroupIDs.Add(channelGroupIDs[i]);
                }
            }
            return ip;
        }

        /// <summary>
        /// comparaison de 2 tarifs, retourne true s'ils sont identiques
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public bool compare(IPTVTariff ip)
        {
            if (ip.compteur != compteur) return false;
            if (ip.number != number) return false;
            if (ip.name != name) return false;
            if (ip.channelGroupIDs.Count != channelGroupIDs.Count) return false;
            // Ids are compared position by position, so the same groups in another order count as
            // different.
            for (int i = 0; i < channelGroupIDs.Count; i++)
            {
                if (ip.channelGroupIDs[i] != channelGroupIDs[i]) return false;
            }
            return true;
        }


        /// <summary>
        /// Rebuilds channelGroupIDs from the compteur of each group in IPTVChannels, in list order.
        /// Because IPTVChannels is not saved, this is how the groups reach the stored data.
        /// Example: groups with compteur 4 and 7 give ids [4,7].
        /// </summary>
        public void putIDsInChannelGroupIDs()
        {
            // A new collection replaces the old one, so handlers attached to the previous
            // channelGroupIDs instance see none of these changes.
            channelGroupIDs = new ObservableCollection<int>();
            if (IPTVChannels.Count > 0)
            {
                for (int i = 0; i < IPTVChannels.Count; i++)
                {
                    channelGroupIDs.Add(IPTVChannels[i].compteur);
                }
            }
        }
    }

    /// <summary>
    /// A programme genre with a name and up to ten numbered translations packed into traducs; Name1
    /// to Name4 read and write slots 1 to 4.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    /// <summary>
    /// Le genre d'un programme
    /// </summary>
    public class IPTVGenre : INotifyPropertyChanged
    {
        public int compteur = 0;
        [XmlIgnore]
        public int Compteur
        {
            get { return compteur; }
            set { compteur = value; }
        }
        public string name = "";
        [XmlIgnore]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// traducs uses the "key,value;key,value" form read by getArgument: for "1,Drama;3,Drame",
        /// Name1 is "Drama", Name2 is empty and Name3 is "Drame".
        /// </summary>
        public string traducs = "";
        [XmlIgnore]
        public string Name1
        {
            get
            {
                // An empty traducs returns empty text at once; getArgument would give the same
                // result.
                if (traducs != "")
                {
                    return getArgument(traducs, 1);
                }
                else return "";
            }
            // modifieArgument with numMax 10 keeps slots 5 to 10 intact while replacing slot 1; an
            // empty value removes the slot from traducs.
            set { string s = value; traducs = modifieArgument(traducs, 10, 1, s); OnPropertyChanged("Name1"); }
        }

        [XmlIgnore]
        public string Name2
        {
            get
            {
                if (traducs != "")
                {
                    return getArgument(traducs, 2);
                }
                else return "";
            }
            set { string s = value; traducs = modifieArgument(traducs, 10, 2, s); OnPropertyChanged("Name2"); }
        }
        [XmlIgnore]
        public string Name3
        {
            get
            {
                if (traducs != "")
                {
                    return getArgument(traducs, 3);
                }
                else return "";
            }
            set { string s = value; traducs = modifieArgument(traducs, 10, 3, s); OnPropertyChanged("Name3"); }
        }

        [XmlIgnore]
        public string Name4
        {
            get
            {
                if (traducs != "")
                {
                    return getArgument(traducs, 4);
                }
                else return "";
            }
            set { string s = value; traducs = modifieArgument(traducs, 10, 4, s); OnPropertyChanged("Name4"); }
        }


        /// <summary>
        /// Event implementation
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The OnPropertyChanged method that sends out the notification to the binding target that the Title has been updated.
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            }
        }
        public IPTVGenre()
        {
        }

        /// <summary>
        /// Same parsing as IPTVChannel.getArgument: keys must be ascending integers, and a missing
        /// key yields an empty string.
        /// </summary>
        public string getArgument(string source, int num)
        {
            int deb = -1, pos = -1, num1 = -1;
            if (source == null || source == "") return "";
            while (true)
            {
                pos = source.IndexOf(',', deb + 1);
                if (pos == -1) return "";
                string s1 = source.Substring(deb + 1, pos - deb - 1);
                num1 = int.Parse(s1);
                if (num1 > num) return "";
                if (num1 == num)
                {
                    deb = source.IndexOf(';', pos + 1);
                    if (deb == -1)
                    {
                        return source.Substring(pos + 1);
                    }
                    return source.Substring(pos + 1, deb - pos - 1);
                }
                deb = source.IndexOf(';', pos + 1);
                if (deb == -1)
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Same rebuild as IPTVChannel.modifieArgument: every slot up to numMax is read, one is
        /// replaced, and the non-empty ones are written back in key order.
        /// </summary>
        public string modifieArgument(string source, int numMax, int num, string val)
        {
            int i;
            string sortie = "";
            List<string> lVal = new List<string>();
            for (i = 0; i < numMax; i++)
            {
                lVal.Add(getArgument(source, i + 1));
            }
            if (num > 0 && num <= numMax)
            {
                num--;
                if (val == null) val = "";
                lVal[num] = val;
            }

            for (i = 0; i < numMax; i++)
            {
                if (lVal[i] != "")
                {
                    sortie = addArgument(sortie, i + 1, lVal[i]);
                }
            }
            return sortie;
        }

        // ajoute un argument
        public string addArgument(string source, int num, string arg)
        {
            // Appends the pair as it is; keeping keys ascending is left to the caller, here
            // modifieArgument.
            if (source == null) source = "";
            if (arg == null || arg == "") return source;
            else if (source == "") return source + num.ToString() + "," + arg;
            else return source + ";" + num.ToString() + "," + arg;
        }

        public IPTVGenre copy()
        {
            // traducs is copied as a whole, so all translations go with the copy.
            IPTVGenre ip = new IPTVGenre();
            ip.compteur = this.compteur;
            ip.name = this.name;
            ip.traducs = this.traducs;
            return ip;
        }

        public bool compare(IPTVGenre ip)
        {
            if (ip.compteur != compteur) return false;
            if (ip.name != name) return false;
            if (ip.traducs != traducs) return false;
            return true;
        }
    }


    /// <summary>
    /// A language with a name and a logo; the logo becomes an image through the App's
    /// getBitmapImage.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    /// <summary>
    /// Langue enregistrée sur le serveur
    /// </summary>
    public class IPTVLangue : INotifyPropertyChanged
    {
        [XmlIgnore]
        public App myApp;
        public string name = "";
        [XmlIgnore]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string logo = "";
        [XmlIgnore]
        public ImageSource thumbnail
        {
            get
            {
                try
                {
                    // An empty logo gives no image without calling getBitmapImage; an exception
                    // while loading is logged and also gives null.
                    if (logo != "")
                    {
                        BitmapImage lBitmapImage = myApp.getBitmapImage(logo);
                        return lBitmapImage;
                    }
                }
                catch
                {
                    myApp.TVT.AjouteDebug("MediaItems error1");
                }
                return null;
            }
            set
            {
                OnPropertyChanged("thumbnail");
            }
        }

        /// <summary>
        /// Event implementation
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The OnPropertyChanged method that sends out the notification to the binding target that the Title has been updated.
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            }
        }
        public IPTVLangue()
        {
            myApp = Application.Current as App;
        }

        public IPTVLangue copy()
        {
            // The copy gets its own myApp from the constructor; only name and logo are carried
            // over.
            IPTVLangue ip = new IPTVLangue();
            ip.name = this.name;
            ip.logo = this.logo;
            return ip;
        }

        public bool compare(IPTVLangue ip)
        {
            if (ip.name != name) return false;
            if (ip.logo != logo) return false;
            return true;
        }
    }


    /// <summary>
    /// A session holding civility, first and last names, language, and arrival and departure dates
    /// kept as text, plus an unsaved link to an IPTVLocation. Sessions sort by full name.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    /// <summary>
    /// Session du TV Planning Server (chambre)
    /// </summary>
    public class IPTVClient2 : INotifyPropertyChanged, IComparable
    {
        /// <summary>
        /// civilitePMS has no initializer and starts as null, unlike the other strings here;
        /// compare treats two nulls as equal.
        /// </summary>
        public string civilitePMS;
        public int civilite = 0;
        public string firstName = "";
        public string lastName = "";
        [XmlIgnore]
        public string Name
        {
            // Full name joined with one space: "A" and "B" give "A B", and two empty names give "
            // ".
            get { return firstName + " " + lastName; } set { }
        }
        public string langue = "";
        public string arrivalDate = "";
        public string departureDate = "";

        /// <summary>
        /// loc is not saved, so after loading from XML it stays null until set, and Name1 then
        /// returns an empty string.
        /// </summary>
        [XmlIgnore]
        public IPTVLocation loc = null;
        /// <summary>
        /// Name1 has no [XmlIgnore], so XmlSerializer writes the location name; when reading, the
        /// empty setter discards it.
        /// </summary>
        public string Name1
        {
            get
            {
                if (loc != null)
                {
                    return loc.name;
                }
                else return "";
            }
            set { }
        }

        /// <summary>
        /// Event implementation
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The OnPropertyChanged method that sends out the notification to the binding target that the Title has been updated.
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            }
        }

        public IPTVClient2()
        {
        }

        int IComparable.CompareTo(object obj)
        {
            IPTVClient2 c = (IPTVClient2)obj;
            // Sorts by full name, so the first name decides first: "A Z" comes before "B A".
            return String.Compare(Name, c.Name);
        }

        public IPTVClient2 copy()
        {
            // loc is not copied, so the copy has no location until one is assigned.
            IPTVClient2 ip = new IPTVClient2();
            ip.civilite = this.civilite;
            ip.civilitePMS = this.civilitePMS;
            ip.firstName = this.firstName;
            ip.lastName = this.lastName;
            ip.langue = this.langue;
            ip.arrivalDate = this.arrivalDate;
            ip.departureDate = this.departureDate;
            return ip;
        }

        public bool compare(IPTVClient2 c)
        {
            if (c.civilite != civilite) return false;
            if (c.civilitePMS != civilitePMS) return false;
            if (c.firstName != firstName) return false;
            if (c.lastName != lastName) return false;
            if (c.langue != langue) return false;
            if (c.arrivalDate != arrivalDate) return false;
            if (c.departureDate != departureDate) return false;
            return true;
        }

    }


    /// <summary>
    /// A plain record of an expected arrival with DateTime dates, a location name and a sourceFile
    /// text; it raises no change notifications and sorts by arrival date.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    /// <summary>
    /// Contient des infos sur les personnes qui vont arriver (fichiers à analyser) de type IET de MTI
    /// </summary>
    public class IPTVClient3 : IComparable
    {
        public string civilitePMS;
        public int civilite = 0;
        public string firstName = "";
        public string lastName = "";
        public string langue = "";
        /// <summary>
        /// Unset dates keep DateTime's default, DateTime.MinValue, so such entries sort before any
        /// real arrival.
        /// </summary>
        public DateTime arrivalDate;
        public DateTime departureDate;
        public string location = "";
        public string sourceFile = "";

        int IComparable.CompareTo(object obj)
        {
            IPTVClient3 c = (IPTVClient3)obj;
            // DateTime.CompareTo orders by ticks, so the earliest arrival comes first.
            return arrivalDate.CompareTo(c.arrivalDate);
        }

        public IPTVClient3 copy()
        {
            // DateTime is a value type, so the dates are copied outright.
            IPTVClient3 ip = new IPTVClient3();
            ip.civilite = this.civilite;
            ip.civilitePMS = this.civilitePMS;
            ip.firstName = this.firstName;
            ip.lastName = this.lastName;
            ip.langue = this.langue;
            ip.arrivalDate = this.arrivalDate;
            ip.departureDate = this.departureDate;
            ip.location = this.location;
            ip.sourceFile = this.sourceFile;
            return ip;
        }
    }




    /// <summary>
    /// A country with a saved counter and a name; its setters raise no notifications and countries
    /// sort by name.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class IPTVCountry : INotifyPropertyChanged, IComparable
    {
        public int compteur = 0;
        public string name = "";
        [XmlIgnore]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        [XmlIgnore]
        public int Compteur
        {
            get { return compteur; }
            set { compteur = value; }
        }
        /// <summary>
        /// Event implementation
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The OnPropertyChanged method that sends out the notification to the binding target that the Title has been updated.
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            }
        }
        public IPTVCountry()
        {
        }

        int IComparable.CompareTo(object obj)
        {
            IPTVCountry c = (IPTVCountry)obj;
            // Culture-aware comparison; a null name sorts before any non-null one.
            return String.Compare(name, c.name);
        }

    }

    /// <summary>
    /// A device with a name and a description; its setters raise no notifications.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class IPTVDevice : INotifyPropertyChanged
    {
        public int compteur = 0;
        public string name = "";
        public string description = "";

        [XmlIgnore]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        [XmlIgnore]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// Event implementation
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The OnPropertyChanged method that sends out the notification to the binding target that the Title has been updated.
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            }
        }
        public IPTVDevice()
        {
        }

        public IPTVDevice copy()
        {
            // Only name and description are carried into the copy.
            IPTVDevice ip = new IPTVDevice();
            ip.name = this.name;
            ip.description = this.description;
            return ip;
        }

        public bool compare(IPTVDevice ip)
        {
            // compare checks the same two fields that copy carries over.
            if (ip.name != name) return false;
            if (ip.description != description) return false;
            return true;
        }
    }




}
