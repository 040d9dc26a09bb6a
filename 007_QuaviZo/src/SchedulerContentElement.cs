using System;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo
{
    /// <summary>
    /// The movable box that holds one SchedulerElement on the SchedulerCanvas: placed by its Canvas
    /// top (start) and height (duration), selected through the canvas's SelectionService.
    /// moveFlag: 0 at rest, 1 pressed (no direction yet), 2 moving in time, 3 dragged outside.
    /// </summary>
    public class SchedulerContentElement : ContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(SchedulerContentElement), new FrameworkPropertyMetadata(false));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public Guid ID = Guid.NewGuid();
        /// <summary>The ID of the item this one is grouped under, Guid.Empty for a top-level item.</summary>
        public Guid ParentID = Guid.Empty;
        public int moveFlag = 0;
        /// <summary>The block of the day this item shows.</summary>
        public hourBlockSE hbSE;

        public SchedulerContentElement()
        {
            // The thumbs of the template find their item through the DataContext.
            DataContext = this;
        }
    }
}
