using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Provides helper methods that extend the capability of the System.Windows.Controls.ItemsControl object.
    /// </summary>
    /// <remarks>
    /// Provides helper methods that extend the capability of the System.Windows.Controls.ItemsControl object.
    /// </remarks>
    public static class ItemsControlExtensions
    {
        #region Methods

        #region GetItemsHost(this ItemsControl control)

        /// <summary>
        /// Retrieves the ItemsHost panel within an ItemsControl.
        /// </summary>
        /// <param name="itemsControl">The ItemsControl to act upon.</param>
        /// <returns>Returns the ItemsHost within an ItemsControl.</returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown when either the parameter itemsControl control is null.</exception>
        /// <remarks>
        /// When no item host is found for the itemsControl control, the method returns null.
        /// </remarks>
        public static Panel GetItemsHost(this ItemsControl itemsControl)
        {
            // Row and tabular controls expose their host directly; other controls are searched
            // through their template.
            if (itemsControl == null)
                throw new ArgumentNullException("itemsControl");
            AdvRowControl rowControl = itemsControl as AdvRowControl;
            if (rowControl != null)
                return rowControl.ItemsHost;
            AdvTabularControl tabularControl = itemsControl as AdvTabularControl;
            if (tabularControl != null)
                return tabularControl.ItemsHost;

            // Lookup falls back from the named template part, to applying the template, to a
            // forced layout and a visual tree search, because the presenter may not exist yet.
            ItemsPresenter itemsPresenter = (ItemsPresenter)itemsControl.Template.FindName("ItemsHost", itemsControl);
            if (itemsPresenter == null)
            {
                itemsControl.ApplyTemplate();
                itemsPresenter = (ItemsPresenter)itemsControl.Template.FindName("ItemsHost", itemsControl);
                if (itemsPresenter == null)
                {
                    itemsControl.UpdateLayout();
                    itemsPresenter = itemsControl.GetFirstDescendent<ItemsPresenter>();
                }
            }
            Panel panel;
            if (itemsPresenter != null && VisualTreeHelper.GetChildrenCount(itemsPresenter) > 0)
            {
                // The items panel is taken to be the first visual child of the ItemsPresenter.
                panel = (Panel)VisualTreeHelper.GetChild(itemsPresenter, 0);
                if (panel != null)
                    return panel;
            }

            // Last resort: the parent of the first generated container, which yields null when no
            // container has been generated.
            FrameworkElement firstItem = itemsControl.ItemContainerGenerator.ContainerFromIndex(0) as FrameworkElement;
            if (firstItem != null)
                return VisualTreeHelper.GetParent(firstItem) as Panel;
            else
                return null;
        }
        #endregion

        /// <summary>
        /// Unlike GetItemsHost, returns null instead of throwing for a null control or missing
        /// template.
        /// </summary>
        public static Panel PrepareItemsHost( this ItemsControl itemsControl)
        {
            //Guards
            if (itemsControl == null) return null;

            //Ensures that ItemsPresenter is created and the "UI" is rendered
            itemsControl.ApplyTemplate();

            // A control with no template after ApplyTemplate has no items host to find.
            if (itemsControl.Template == null) return null;

            var itemsPresenter = itemsControl.Template.FindName("ItemsHost", itemsControl) as ItemsPresenter;
            if (itemsPresenter != null)
            {
                //Ensures that VirtualizingItemsPanel is created
                itemsPresenter.ApplyTemplate();
            }
            else
            {
                //When the Panel is dynamically created itemsPresenter is null after the first Update() call
                //Therefore we just find the Panel inside the visual tree
                itemsPresenter= itemsControl.GetFirstDescendent<ItemsPresenter>();
                if (itemsPresenter == null)
                {
                    itemsControl.UpdateLayout();
                    itemsPresenter = itemsControl.GetFirstDescendent<ItemsPresenter>();
                }
            }
            
            //Will return null if nothing found
            if (itemsPresenter == null) return null;

            //Walk to the first child
            if (VisualTreeHelper.GetChildrenCount(itemsPresenter) > 0)
            {
                // Reading Children is kept as the step the comment above describes, before the
                // panel is returned.
                var panel = (Panel)VisualTreeHelper.GetChild(itemsPresenter, 0);
                //Refresh internal children
                var children = panel.Children;
                return panel;
            }

            return null;            
        }
        #endregion
    }
}
