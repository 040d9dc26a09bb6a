/*
 * Event data for column events: the base type carries the affected ColumnDefinition, and the
 * width-change type adds the width before and after the change.
 */
using System;
using System.Dynamic;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    public class ColumnEventArgs : EventArgs
    {
        public ColumnEventArgs(ColumnDefinition column)
        {
            this.Column = column;
        }

        public ColumnDefinition Column { get; private set; }
    }

    public class ColumnWidthChangedEventArgs : ColumnEventArgs
    {
        /// <summary>
        /// Values are fixed at construction, and the private setters keep handlers from changing
        /// them.
        /// </summary>
        public ColumnWidthChangedEventArgs(ColumnDefinition column, double oldWidth, double newWidth)
            :base(column)
        {
            this.OldWidth = oldWidth;
            this.NewWidth = newWidth;
        }

        #region Public Properties

        public double OldWidth { get; private set; }

        public double NewWidth { get; private set; }

        #endregion
    }
}
