/*
 * A tree node view model for an entry of App.sgl, found by its ID. It follows the same lazy
 * pattern as the media tree nodes: a shared placeholder child stays until the first expansion,
 * which calls LoadChildren for subclasses to fill. Here the expanded state lives in the node's own
 * field, so a rebuilt node starts collapsed. The name is read-only and there is no thumbnail.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using QuaviZo.sources;

namespace QuaviZo
{
    /// <summary>
    /// Node of the schedule group tree (ScheduleGroupsControl): an entry of App.sgl shown by its
    /// ID. Folders are myDirViewModelScheduleGroups; a lazy node holds one placeholder child until
    /// it is expanded.
    /// </summary>
    public class TreeViewItemViewModelScheduleGroups : INotifyPropertyChanged
    {
        /// <summary>
        /// One placeholder instance is shared by every lazy node; HasDummyChild compares against it
        /// by reference.
        /// </summary>
        static readonly TreeViewItemViewModelScheduleGroups DummyChild = new TreeViewItemViewModelScheduleGroups();

        readonly ObservableCollection<TreeViewItemViewModelScheduleGroups> _children;
        readonly TreeViewItemViewModelScheduleGroups _parent;

        public App myApp;
        int _ID = 0;
        public int _dirType = 0;
        bool _isExpanded;
        bool _isSelected;

        public TreeViewItemViewModelScheduleGroups(TreeViewItemViewModelScheduleGroups parent, bool lazyLoadChildren, int leID)
        {
            myApp = System.Windows.Application.Current as App;
            _ID = leID;
            _parent = parent;
            // The entry is linked back to this node only when its ID exists in sgl; a later node
            // with the same ID replaces the link.
            if (myApp.sgl.ContainsKey(leID))
                myApp.sgl[leID]._tvivm = this;
            _children = new ObservableCollection<TreeViewItemViewModelScheduleGroups>();
            if (lazyLoadChildren)
                _children.Add(DummyChild);
        }

        // Placeholder only: ID 0, no children.
        private TreeViewItemViewModelScheduleGroups()
        {
        }

        public ObservableCollection<TreeViewItemViewModelScheduleGroups> Children
        {
            get { return _children; }
        }

        public bool HasDummyChild
        {
            get { return this.Children.Count == 1 && this.Children[0] == DummyChild; }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                // Only the placeholder (ID 0) is refused. An ID missing from sgl can still expand
                // and load children, unlike the media tree, which checks its dictionary.
                if (_ID == 0) return;
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    this.OnPropertyChanged("IsExpanded");
                }
                // Opening a node opens its ancestors up to the root.
                if (value && _parent != null)
                    _parent.IsExpanded = true;
                // This runs on every set, a collapse included. Loading happens once, because
                // removing the placeholder makes HasDummyChild false afterwards.
                if (this.HasDummyChild)
                {
                    this.Children.Remove(DummyChild);
                    // The base version adds nothing; subclasses supply the children.
                    this.LoadChildren();
                }
            }
        }

        public int ID
        {
            get { return _ID; }
            set
            {
                _ID = value;
                this.OnPropertyChanged("ID");
                // Raising name makes bindings read the label again from sgl for the new ID.
                this.OnPropertyChanged("name");
            }
        }

        public string name
        {
            get
            {
                // The placeholder and IDs missing from sgl show an empty label.
                if (_ID != 0 && myApp.sgl.ContainsKey(_ID))
                    return myApp.sgl[_ID].name;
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

        protected virtual void LoadChildren()
        {
        }

        public TreeViewItemViewModelScheduleGroups Parent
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
