/*
 * Presents application entries as lazily loaded nodes for a WPF tree. Each node holds only an ID
 * and reads its name, expansion and selection from the app-wide myApp.tvapl store, raising
 * PropertyChanged when its setters change that store. ID 0 has no store entry: getters return
 * defaults and setters do nothing. A shared placeholder child makes a node expandable until the
 * first set of IsExpanded swaps it for real children through LoadChildren. Expanding a node also
 * expands each of its ancestors.
 */
using System.ComponentModel;
using System.Windows;
using System.Collections.ObjectModel;
using QuaviZo;

namespace QuaviZo
{
    public class TreeViewItemViewModelApplications : INotifyPropertyChanged
    {
        #region Data

        /// <summary>
        /// Single placeholder shared by all nodes; HasDummyChild finds it by reference.
        /// </summary>
        static readonly TreeViewItemViewModelApplications DummyChild = new TreeViewItemViewModelApplications();

        readonly ObservableCollection<TreeViewItemViewModelApplications> _children;
        readonly TreeViewItemViewModelApplications _parent;

        public App myApp;
        int _ID = 0;
        public int _dirType = 0;
        /// <summary>
        /// Registers this node on its store entry so the store can reach it; any exception from
        /// that lookup is ignored, so the node is still built.
        /// </summary>
        public TreeViewItemViewModelApplications(TreeViewItemViewModelApplications parent, bool lazyLoadChildren, int leID)
        {
            myApp = System.Windows.Application.Current as App;
            _ID = leID;
            _parent = parent;
            try
            {
                myApp.tvapl[leID]._tvivm = this;
            }
            catch
            {

            }
            // Preselects the node whose ID matches the app's pending selection.
            if (myApp.selectedForSelection == _ID)
            {
                IsSelected = true;
            }

            _children = new ObservableCollection<TreeViewItemViewModelApplications>();

            if (lazyLoadChildren)
                _children.Add(DummyChild);
        }

        /// <summary>
        /// Used only to build DummyChild; it gets no children collection and an ID of 0.
        /// </summary>
        private TreeViewItemViewModelApplications()
        {

        }

        #endregion // Data

        #region Presentation Members

        public ObservableCollection<TreeViewItemViewModelApplications> Children
        {
            get
            {
                return _children;
            }
        }

        public bool HasDummyChild
        {
            get
            {
                // True only while the placeholder is the sole child, meaning real children have
                // not been loaded.
                return this.Children.Count == 1 && this.Children[0] == DummyChild;
            }
        }

        public bool IsExpanded
        {
            get
            {
                if (_ID != 0)
                    return myApp.tvapl[_ID].IsExpanded;
                else
                    return false;
            }
            set
            {
                if (_ID != 0)
                {
                    if (value != myApp.tvapl[_ID].IsExpanded)
                    {
                        myApp.tvapl[_ID].IsExpanded = value;
                        this.OnPropertyChanged("IsExpanded");
                    }

                    // Runs even when the value did not change, so setting true walks up through
                    // every ancestor; setting false never collapses parents.
                    if (myApp.tvapl[_ID].IsExpanded && _parent != null)
                    {
                        _parent.IsExpanded = true;
                    }

                    // Runs on any set, even to false, so the first set of IsExpanded loads
                    // children once.
                    if (this.HasDummyChild)
                    {
                        this.Children.Remove(DummyChild);
                        this.LoadChildren();
                    }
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
                // Name is read from the store by ID, so it changes with ID.
                this.OnPropertyChanged("name");
            }
        }

        public string name
        {
            get
            {
                if (_ID != 0)
                    return myApp.tvapl[_ID].name;
                else
                    return "";
            }
            // Assignments are discarded; the name comes only from the store.
            set
            {
            }
        }

        public bool IsSelected
        {
            get
            {
                if (_ID != 0)
                    return myApp.tvapl[_ID].IsSelected;
                else
                    return false;
            }
            set
            {
                if (_ID != 0)
                {
                    if (value != myApp.tvapl[_ID].IsSelected)
                    {
                        myApp.tvapl[_ID].IsSelected = value;
                        this.OnPropertyChanged("IsSelected");
                    }
                }
            }
        }

        /// <summary>
        /// Hook for subclasses to fill Children after the placeholder is removed; it does nothing
        /// here.
        /// </summary>
        protected virtual void LoadChildren()
        {

        }

        public TreeViewItemViewModelApplications Parent
        {
            get { return _parent; }
        }

        #endregion // Presentation Members

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion // INotifyPropertyChanged Members
    }
}
