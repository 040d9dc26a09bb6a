/*
 * Builds a lazily loaded tree of schedule levels from App.sll for WPF binding. Each node keeps its
 * ID and its parent. A lazy node starts with the shared placeholder child. The first time
 * IsExpanded is set on it, the placeholder is swapped for one new lazy node per sub-level. Setting
 * IsExpanded to true also expands every ancestor up to the root, and changes to IsExpanded and
 * IsSelected are raised through PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using QuaviZo.sources;

namespace QuaviZo
{
    /// <summary>
    /// Node of the schedule level tree (HeadDirViewModelScheduleLevels): an entry of App.sll shown
    /// by its ID. Every level may hold sub-levels, so a lazy node holds one placeholder child until
    /// it is expanded; its children are the levels whose parent level is its ID, by name.
    /// </summary>
    public class myDirViewModelScheduleLevels : INotifyPropertyChanged
    {
        /// <summary>
        /// One placeholder shared by every lazy node. Its private constructor leaves ID at 0, myApp
        /// null and the children collection unset.
        /// </summary>
        static readonly myDirViewModelScheduleLevels DummyChild = new myDirViewModelScheduleLevels();

        readonly ObservableCollection<myDirViewModelScheduleLevels> _children;
        readonly myDirViewModelScheduleLevels _parent;

        public App myApp;
        int _ID = 0;
        bool _isExpanded;
        bool _isSelected;

        public myDirViewModelScheduleLevels(int leID, myDirViewModelScheduleLevels parent, bool lazyLoadChildren)
        {
            myApp = System.Windows.Application.Current as App;
            _ID = leID;
            _parent = parent;
            _children = new ObservableCollection<myDirViewModelScheduleLevels>();
            if (lazyLoadChildren)
                _children.Add(DummyChild);
        }

        // Placeholder only: ID 0, no children.
        private myDirViewModelScheduleLevels()
        {
        }

        public ObservableCollection<myDirViewModelScheduleLevels> Children
        {
            get { return _children; }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                // The placeholder has ID 0 and no children collection, so this return keeps it
                // from reaching the checks below.
                if (_ID == 0) return;
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    this.OnPropertyChanged("IsExpanded");
                }
                // Runs even when the value did not change, and each parent does the same, so the
                // whole chain up to the root ends up expanded.
                if (value && _parent != null)
                    _parent.IsExpanded = true;
                // The placeholder is replaced once. After that the count or first child no longer
                // match, so expanding again does not reload.
                if (_children.Count == 1 && _children[0] == DummyChild)
                {
                    _children.Remove(DummyChild);
                    // Sub-levels are the levels whose level equals this ID, excluding an entry
                    // that points to itself, ordered by name ignoring case. Each new node is lazy,
                    // so it shows an expander even if it turns out to have no sub-levels.
                    foreach (ScheduleLevels sl in myApp.sll.Values.Where(l => l.level == _ID && l.compteur != _ID)
                        .OrderBy(l => l.name, StringComparer.CurrentCultureIgnoreCase).ToList())
                        _children.Add(new myDirViewModelScheduleLevels(sl.compteur, this, true));
                }
            }
        }

        public int ID
        {
            get { return _ID; }
        }

        public string name
        {
            get
            {
                // Returns an empty name for the placeholder or for an ID no longer in App.sll,
                // without touching myApp.
                if (_ID != 0 && myApp.sll.ContainsKey(_ID))
                    return myApp.sll[_ID].name;
                return "";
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

        public myDirViewModelScheduleLevels Parent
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
