/*
 * Holds a display item for list or tree binding, plus classes that XmlSerializer maps to and from
 * category and media XML. FileSystemItem keeps its name, type and ID. Its computed properties look
 * up title, duration and date in myApp.mil by ID, and return an empty string when ID is 0 or the
 * lookup throws. Their setters are empty, so assigned values are discarded and each read
 * recomputes the value. The media list sorts by title through IComparable.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    public class FileSystemItem
    {
        /// <summary>
        /// Both constructors set this to Application.Current cast as App, and it is null when the
        /// current application is not an App.
        /// </summary>
        public App myApp;
        public string Name { get; set; }
        public int ItemType { get; set; }
        public int ID { get; set; }
        [XmlIgnore]
        public bool isCheck { get; set; }
        [XmlIgnore]
        public bool Enabled { get; set; }
        
        [XmlIgnore]
        public BitmapImage estLa { get{
                                    if (this.ItemType == 2)
                                        if (this.present == true) {
                                           
                                            return myApp.biclear;
                                        }
                                        else return myApp.biquitter;
                                    else
                                        return null;
                                    }
                set { } }
        public bool present = false;
        public string curPC = ""; 
        /// <summary>
        /// isCheck and Enabled start true, while present and curPC keep their field initializers of
        /// false and an empty string.
        /// </summary>
        public FileSystemItem(string name, int type,int id)
        {
            myApp = Application.Current as App;          
            isCheck = true;
            Enabled = true;
            this.Name = name;
            this.ItemType = type;
            this.ID = id;
        }

        public FileSystemItem(string name, int type, int id, bool pres, string pc)
        {
            myApp = Application.Current as App;      
            isCheck = true;
            Enabled = true;
            this.Name = name;
            this.ItemType = type;
            this.ID = id;
            this.present = pres;
            this.curPC = pc;
        }


        [XmlIgnore]
        public string Title
        {
            get
            {
                try
                {
                    if (this.ID != 0)
                    {
                        if (myApp.mil[this.ID].title != null && myApp.mil[this.ID].title != "")
                        {
                            return  myApp.mil[this.ID].title;
                        }
                        else return this.Name;
                    }
                }
                catch { }
                return "";
            }
            set {  }
        }

        [XmlIgnore]
        public string getCurPC
        {
            get{ return this.curPC; }
            set {  }
        }

        [XmlIgnore]
        public string MDuration
        {
            get
            {
                try
                {
                    if (ID != 0)
                    {
                        if (myApp.mil[this.ID].duration != 0)
                        {
                            
                            return myApp.mil[this.ID].makeDuree(myApp.mil[this.ID].duration);
                        }
                    }
                }
                catch { }
                return "";
            }
            set { }
        }

        [XmlIgnore]
        public string LastModified
        {
            get
            {
                try
                {
                    if (ID != 0) { 
                    DateTime dt = myApp.mil[this.ID].lastModifiedWPF;
                    // In this custom format "/" is replaced by the current culture's date
                    // separator, so the output is a two-digit day and month and a four-digit year,
                    // joined by that separator.
                    return dt.ToString("dd/MM/yyyy");
                    }
                }
                catch
                { }
                return "";
            }
            set {  }
        }
        
        
        [XmlIgnore]
        public System.Windows.Visibility isVisible {
            get {
                try
                {
                    if(this.ItemType == 2) return System.Windows.Visibility.Visible;
                }
                catch { }
                return System.Windows.Visibility.Collapsed;   }
            set {  }
        }
    }



    public  class category
    {
        public String pid;
        public int cid;
        public String picture_filename;
        public String picture_url;
        public String name;
        public String description;
    }


     /// <summary>
     /// The list is read from and written to a "categories" element, with one "category" child per
     /// entry.
     /// </summary>
     public class kissCategories
    {
        [System.Xml.Serialization.XmlArray("categories")]
        [System.Xml.Serialization.XmlArrayItem("category")]
        public List<category> categories;
    }



    public class media : System.IComparable
    {
        public int mid;
        public int cid;
        public string mediakey;
        public int uid;
        public string username;
        public int mediatype;
        public string title;
        public string thumbnail_filename;
        public string thumbnail_url;
        public string meta_title;
        public string meta_description;
        public string meta_keywords;
        public string meta_author;
        public string meta_copyright;
        public string media_filename;
        public string media_url;
        public int count_views;
        public string created_at;
        public string updated_at;


        /// <summary>
        /// Orders by title with the culture-sensitive String.Compare, where a null title sorts
        /// before any non-null one. Passing an object that is not a media throws
        /// InvalidCastException.
        /// </summary>
        int System.IComparable.CompareTo(object obj)
        {
            media m = (media)obj;
            return String.Compare(this.title, m.title);
        }

    }

    public class kissResult
    {
        [System.Xml.Serialization.XmlArray("medias")]
        [System.Xml.Serialization.XmlArrayItem("media")]
        public List<media> medias = new List<media>();
    }
}
