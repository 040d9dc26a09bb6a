/*
 * A tree node view model that mirrors one entry of App.mil, found by its ID. The node keeps no
 * expanded state of its own: IsExpanded reads and writes the flag stored on the entry. The
 * constructor links the entry back to the node through _tvivm. Lazy nodes start with a single
 * shared placeholder child; the first set of IsExpanded removes it and calls LoadChildren, which
 * subclasses override to add the real children. The thumbnail is read from disk on demand and held
 * through a weak reference.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media.Imaging;
using QuaviZo.sources;

namespace QuaviZo
{
    /// <summary>
    /// Node of the media tree (LoadOnDemandDemoControl): an entry of App.mil shown by its ID.
    /// Folders are myDirViewModel; a lazy node holds one placeholder child until it is expanded.
    /// </summary>
    public class TreeViewItemViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// One placeholder instance is shared by every lazy node; HasDummyChild tells it apart by
        /// reference.
        /// </summary>
        static readonly TreeViewItemViewModel DummyChild = new TreeViewItemViewModel();

        readonly ObservableCollection<TreeViewItemViewModel> _children;
        readonly TreeViewItemViewModel _parent;

        public App myApp;
        int _ID = 0;
        public int _dirType = 0;
        bool _isSelected;
        // Cached thumbnail; LoadOnDemandDemoControl.changeNode empties it so the image is read again.
        public WeakReference _weakBitmap = new WeakReference(null);

        public TreeViewItemViewModel(TreeViewItemViewModel parent, bool lazyLoadChildren, int leID)
        {
            myApp = System.Windows.Application.Current as App;
            _ID = leID;
            _parent = parent;
            // A later node built for the same ID replaces this back-link. An ID missing from mil
            // gets no link and reads as an empty name and a collapsed node.
            if (myApp.mil.ContainsKey(leID))
                myApp.mil[leID]._tvivm = this;
            _children = new ObservableCollection<TreeViewItemViewModel>();
            if (lazyLoadChildren)
                _children.Add(DummyChild);
        }

        // Placeholder only: ID 0, no children.
        private TreeViewItemViewModel()
        {
        }

        public ObservableCollection<TreeViewItemViewModel> Children
        {
            get { return _children; }
        }

        public bool HasDummyChild
        {
            get { return this.Children.Count == 1 && this.Children[0] == DummyChild; }
        }

        public bool IsExpanded
        {
            get
            {
                // The placeholder (ID 0) and IDs missing from mil always read as collapsed.
                if (_ID != 0 && myApp.mil.ContainsKey(_ID))
                    return myApp.mil[_ID].IsExpanded;
                return false;
            }
            set
            {
                // The placeholder and unknown IDs ignore the set, so they neither expand nor load
                // children.
                if (_ID == 0 || !myApp.mil.ContainsKey(_ID)) return;
                if (value != myApp.mil[_ID].IsExpanded)
                {
                    myApp.mil[_ID].IsExpanded = value;
                    this.OnPropertyChanged("IsExpanded");
                }
                // Opening a node opens its ancestors up to the root.
                if (value && _parent != null)
                    _parent.IsExpanded = true;
                // This check runs on every set, a collapse included. Children load only once,
                // because the placeholder is gone after the first load.
                if (this.HasDummyChild)
                {
                    this.Children.Remove(DummyChild);
                    // The base version adds nothing, so a plain node ends up with no children
                    // after its first expansion.
                    this.LoadChildren();
                }
            }
        }

        public int ID
        {
            get { return _ID; }
            set
            {
                // name and FastBitmap are raised as well, so bindings read them again for the new
                // ID.
                _ID = value;
                this.OnPropertyChanged("ID");
                this.OnPropertyChanged("name");
                this.OnPropertyChanged("FastBitmap");
            }
        }

        public string name
        {
            get
            {
                if (_ID != 0 && myApp.mil.ContainsKey(_ID))
                    return myApp.mil[_ID].name;
                return "";
            }
            set
            {
                // For an unknown ID the value is dropped, but the change is still raised.
                if (_ID != 0 && myApp.mil.ContainsKey(_ID)) myApp.mil[_ID].name = value;
                this.OnPropertyChanged("name");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// The item's thumbnail (thumbnails\ID.jpg in the user directory, prefixed with serviceName
        /// when it is set), read once and kept while it is alive; null when there is none.
        /// </summary>
        public BitmapSource FastBitmap
        {
            get
            {
                BitmapSource bs = _weakBitmap.Target as BitmapSource;
                // A bitmap that is still alive is reused. ID 0 gets null without a disk lookup.
                if (bs != null || _ID == 0) return bs;
                // Example: with an empty serviceName and ID 42, the path ends in
                // thumbnails\42.jpg. With serviceName "abc", it ends in thumbnails\abc_42.jpg.
                string file = myApp.TVT.BraraLinLocalUserDirectory + "\\thumbnails\\" + (myApp.serviceName == "" ? "" : myApp.serviceName + "_") + _ID.ToString() + ".jpg";
                // Nothing is cached when the file is missing, so every get checks the disk again
                // until the file appears.
                if (!System.IO.File.Exists(file)) return null;
                try
                {
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    // OnLoad reads the whole file during EndInit, so the image does not keep the
                    // file open.
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.UriSource = new Uri(System.IO.Path.GetFullPath(file));
                    bi.EndInit();
                    // Freezing makes the bitmap read-only and usable from other threads.
                    bi.Freeze();
                    // The weak reference lets the garbage collector reclaim the image; the next
                    // get then reads the file again.
                    _weakBitmap = new WeakReference(bi);
                    return bi;
                }
                catch
                {
                    // A file that cannot be decoded reads as no thumbnail and is not cached.
                    return null;
                }
            }
        }

        protected virtual void LoadChildren()
        {
        }

        public TreeViewItemViewModel Parent
        {
            get { return _parent; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
