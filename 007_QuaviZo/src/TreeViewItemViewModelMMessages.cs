using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Windows;
using DevExpress.XtraRichEdit.Commands.Internal;
using Microsoft.WindowsAPICodePack.Shell;


namespace QuaviZo
{
    /// <summary>
    /// Base class for all ViewModel classes displayed by TreeViewItems.
    /// This acts as an adapter between a raw data object and a TreeViewItem.
    /// </summary>
    public class TreeViewItemViewModelMMessages : INotifyPropertyChanged
    {
        // A static dummy child item allows each item to show its expansion 
        // arrow before having to populate the item with legitimate children
        private static readonly TreeViewItemViewModelMMessages DummyChild = new TreeViewItemViewModelMMessages();

        // Child items must be added to this collection to appear in the TreeView
        private readonly ObservableCollection<TreeViewItemViewModelMMessages> _children;

        // This TreeViewItem's parent.
        private readonly TreeViewItemViewModelMMessages _parent;

        public App myApp;
        private int _ID = 0;
        public int _dirType = 0;

        public TreeViewItemViewModelMMessages(
            TreeViewItemViewModelMMessages parent, bool lazyLoadChildren, int leID)
        {
            myApp = (Application.Current as App);
            _ID = leID;
            _parent = parent;

            try
            {
                // Hands the central entry a reference back to this view model. Any exception is
                // swallowed, so a node is still built when the lookup for leID fails.
                myApp.tvmpl[leID]._tvivm = this;
            }
            catch
            {
            }

            // Must follow the assignment of _ID. With an ID of 0 the IsSelected setter does
            // nothing.
            if (myApp.selectedForSelection==_ID)
            { IsSelected = true; }

            _children = new ObservableCollection<TreeViewItemViewModelMMessages>();

            // The shared placeholder gives the node an expansion arrow before it has real
            // children. It is swapped out on first expand.
            if (lazyLoadChildren) _children.Add(DummyChild);
        }

        // This is used to create the DummyChild instance.
        private TreeViewItemViewModelMMessages()
        {
        }

        /// <summary>
        /// Returns the logical child items of this object.
        /// </summary>
        public ObservableCollection<TreeViewItemViewModelMMessages> Children
        {
            get { return this._children; }
        }

        /// <summary>
        /// Returns true if this object's Children have not yet been populated.
        /// </summary>
        public Boolean HasDummyChild
        {
            get { return this.Children.Count == 1 && this.Children[0] == DummyChild; }
        }

        /// <summary>
        /// Gets/sets whether the TreeViewItem 
        /// associated with this object is expanded.
        /// </summary>
        public Boolean IsExpanded
        {
            get
            {
                // ID 0 marks a node with no central entry, as with DummyChild. Reads return
                // defaults and writes are ignored.
                if (_ID!=0)
                    return myApp.tvmpl[_ID].IsExpanded;
                else
                    return false;
            }
            set
            {
                if (_ID != 0)
                {
                    if (value != myApp.tvmpl[_ID].IsExpanded)
                    {
                        myApp.tvmpl[_ID].IsExpanded = value;
                        this.OnPropertyChanged("IsExpanded");
                    }

                    // Expand all the way up to the root.
                    if (myApp.tvmpl[_ID].IsExpanded && _parent != null)
                    {
                        // The parent's setter repeats this step, so every ancestor up to the root
                        // is opened. It also runs when the state was already expanded.
                        _parent.IsExpanded = true;
                    }

                    // Lazy load the child items, if necessary.
                    if (this.HasDummyChild)
                    {
                        // The placeholder is removed first so LoadChildren fills an empty
                        // collection. After that HasDummyChild is false, so loading happens only
                        // once. This check runs on any set, including a collapse.
                        this.Children.Remove(DummyChild);
                        this.LoadChildren();
                    }
                }
            }
        }

        public int ID
        {
            get
            {
                return _ID;
            }
            set
            {
                _ID = value;
                this.OnPropertyChanged("ID");
                // name is read from the central entry for the ID, so bindings to it must refresh
                // too.
                this.OnPropertyChanged("name");
            }
        }

        public string name { 
            get
            {
                if (_ID != 0)
                    return myApp.tvmpl[_ID].name;
                else
                    return "";
            }
            // Writes are ignored; the name lives only in the central entry.
            set
            {
            }
        }

        /// <summary>
        /// Gets/sets whether the TreeViewItem 
        /// associated with this object is selected.
        /// </summary>
        public Boolean IsSelected
        {
            get
            {
                if (_ID != 0)
                    return myApp.tvmpl[_ID].IsSelected; 
                else
                    return false;
            }
            set
            {
                if (_ID != 0)
                {
                    // The change is raised only when the stored value differs, which avoids
                    // redundant notifications.
                    if (value != myApp.tvmpl[_ID].IsSelected)
                    {
                        myApp.tvmpl[_ID].IsSelected = value;
                        this.OnPropertyChanged("IsSelected");
                    }
                }
            }
        }

        /// <summary>
        /// Invoked when the child items need to be loaded on demand.
        /// Subclasses can override this to populate the Children collection.
        /// </summary>
        protected virtual void LoadChildren()
        {
            
        }

        /// <summary>
        /// Returns the logical parent item of this object.
        /// </summary>
        public TreeViewItemViewModelMMessages Parent
        {
            get { return _parent; }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion // INotifyPropertyChanged Members
    }
}
