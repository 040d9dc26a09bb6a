/*
 * Resizes scheduler items by dragging their bottom edge, turning the new height into a new end
 * time. After the permission check, the handler caps the drag so no selected item shrinks below
 * MinHeight and turns it into a height scale. DragBottom applies that scale to each group member,
 * converts the height into seconds rounded to whole minutes and writes the end into the old end
 * field. When App.recalculeDureeOld accepts the schedule, the items are marked moving, raised and
 * rebuilt from hB.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using QuaviZo.sources;

namespace QuaviZo.Controls
{
	public class ResizeThumb : Thumb
	{
        private App myApp;
        public ResizeThumb()
        {
            myApp = System.Windows.Application.Current as App;
            this.DragDelta += new DragDeltaEventHandler(ResizeThumb_DragDelta);
        }

        /// <summary>
        /// Same ancestor walk as in DragThumb: it starts at the parent and returns null at the
        /// root.
        /// </summary>
        public static T FindParent<T>(UIElement control) where T : UIElement
        {
            UIElement tmp = System.Windows.Media.VisualTreeHelper.GetParent(control) as UIElement;
            if (tmp != null)
            {
                if (tmp is T)
                    return tmp as T;
                else
                    return FindParent<T>(tmp);
            }
            return default(T);
        }

        void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (!myApp.autoriseSElement(0, null))
            {
                e.Handled = true;
                return;
            }

            var item = DataContext as SchedulerContentElement;
            var scheduler = ResizeThumb.FindParent<SchedulerCanvas>(this);
            // Without a data item or a SchedulerCanvas ancestor the event is left unhandled.
            if (item == null || scheduler == null)
                return;

            if (item.IsSelected)
            {
                double minLeft, minTop;
                double minDeltaVertical, minDeltaHorizontal;


                var selectedItems = scheduler.SelectionService.CurrentSelection.OfType<SchedulerContentElement>();

                // Only minDeltaVertical is used below: the smallest height minus MinHeight across
                // the selection.
                CalculateDragLimits(selectedItems, out minLeft, out minTop, out minDeltaHorizontal, out minDeltaVertical);

                foreach (var item2 in selectedItems)
                {
                    // Only items with an empty ParentID are resized directly; DragBottom reaches
                    // the rest through their group.
                    if (item2 != null && item2.ParentID == Guid.Empty)
                    {
                        double deltaVertical;
                        double oldheight;

                        // Only a Bottom-aligned thumb changes anything.
                        switch (VerticalAlignment)
                        {
                            case VerticalAlignment.Bottom:
                                // Caps shrinking: height 100 with MinHeight 20 allows 80, so
                                // dragging up 120 px counts as 80 and gives a scale of (100 - 80)
                                // / 100 = 0.2, while dragging down 30 px gives (100 + 30) / 100 =
                                // 1.3.
                                deltaVertical = Math.Min(-e.VerticalChange, minDeltaVertical);
                                oldheight = item2.ActualHeight;
                                if (!Double.IsNaN(item2.Height)) if (item2.Height > item2.ActualHeight) oldheight = item2.Height;
                                double scalea = (oldheight - deltaVertical) / oldheight;
                                DragBottom(scheduler, scalea, item2, scheduler.SelectionService);
                                break;
                        }
                    }
                }
                e.Handled = true;
            }
        }

        private void DragBottom(SchedulerCanvas scheduler, double scale, SchedulerContentElement item, SelectionService selectionService)
        {
            if (!myApp.autoriseSElement(0, null))
            {
                return;
            }
            // Each group member gets the same scale, and the loop stops at the first member that
            // cannot change.
            var selectedItems = selectionService.GetGroupMembers(item).Cast<SchedulerContentElement>();
            double top = Canvas.GetTop(item);

            int retVal = 0;
            if (retVal == 0)
            {
                int doNotRecalculeDuree = 0;
                int n = -1;
                Schedule sID_sel = null;
                SElement ref_se = null;

                foreach (var item2 in selectedItems)
                {
                    // An extended item is reset to height 1.0 before its size is computed.
                    if (item2.hbSE.extended != 0)
                    {
                        item2.hbSE.extended = 0;
                        item2.hbSE.height = 1.0;
                    }
                    double oldheight = item2.ActualHeight;
                    if (!Double.IsNaN(item2.Height)) if (item2.Height > item2.ActualHeight) oldheight = item2.Height;

                    // +timeslotsliceheight/2 : permet de bien caler un intercalaire à 24h sur le prochain fond d'image.
                    double newTotalDays = (oldheight * scale + ScheduleSettings.TimeSlotSliceHeight/2.0) / (double)ScheduleSettings.TimeSlotSliceHeight;
                    int newTotalSeconds = (int)(newTotalDays * ScheduleSettings.TimeSlot);
                    int newTotalSecondsInt = 0;
                    if (newTotalSeconds < 0)
                    {
                        newTotalSecondsInt = -newTotalSeconds;
                        newTotalSecondsInt = ((newTotalSecondsInt + 29) / 60) * 60;
                        newTotalSecondsInt = -newTotalSecondsInt;
                    }
                    else
                    {
                        newTotalSecondsInt = newTotalSeconds;
                        newTotalSecondsInt = ((newTotalSecondsInt + 29) / 60) * 60;
                    }
                    newTotalSeconds = newTotalSecondsInt;

                    SchedulerElement se2 = item2.Content as SchedulerElement;
                    if (se2 != null)
                    {
                        // As in DragThumb, the schedule comes from the first SchedulerElement and
                        // its elements get old times equal to their current times.
                        if (n == -1)
                        {
                            n = se2.schedule - 1;
                            if (n < myApp.TELREVEX.telrevex.sl.Count)
                            {
                                sID_sel = myApp.getSID(ref myApp.TELREVEX.telrevex.sl, n);

                                for (int r = 0; r < sID_sel.sel.Count; r++)
                                {
                                    var se3 = sID_sel.sel[r];

                                    if(ref_se == null) ref_se = se3;

                                    se3.oldStartTime = se3.StartTime;
                                    se3.oldEndTime = se3.EndTime;
                                }
                            }
                        }

                        SElement se = se2.hbSE.se;

                        // An item sized to its content drops the whole resize.
                        if(se._sizeToContent)
                        {
                            // si trop petit pi sizeToContent du to size, on sort.
                            doNotRecalculeDuree = 1;
                            break;
                        }

                        se.oldStartTime = se.StartTime;
                        // The start stays and only the end moves; a rejected or unchanged end
                        // stops the resize.
                        se.oldEndTime = se.oldStartTime.AddSeconds(newTotalSeconds);
                        if (myApp.verifieDate(se.oldEndTime, true))
                        {
                            if (se.oldStartTime == se.StartTime && se.oldEndTime == se.EndTime)
                            {
                                doNotRecalculeDuree = 1;
                            }
                        }
                        else doNotRecalculeDuree = 1;
                    }
                    if (doNotRecalculeDuree == 1)
                    {
                        break;
                    }
                }
                // Recalculates only when a schedule was found and no member stopped the loop.
                if (sID_sel != null && doNotRecalculeDuree == 0)
                {
                    if (myApp.recalculeDureeOld(sID_sel, ref_se) == 1)
                    {
                        foreach (var item2 in selectedItems)
                        {
                            // Members are marked moving and raised only after a successful
                            // recalculation, then rebuilt from hB and the canvas is re-measured.
                            item2.moveFlag = 2;
                            scheduler.putZIndex(item2, 9999);
                        }
                        scheduler.updateSCEFromHB(sID_sel.hB);
                        scheduler.InvalidateMeasure();
                    }
                }
            }
        }

        /// <summary>
        /// Computes the minimum left and top (NaN resets to 0) and how far items can shrink, as the
        /// larger of set and actual size minus MinWidth or MinHeight; an empty selection leaves all
        /// four at double.MaxValue.
        /// </summary>
        private void CalculateDragLimits(IEnumerable<SchedulerContentElement> selectedItems, out double minLeft, out double minTop, out double minDeltaHorizontal, out double minDeltaVertical)
        {
            minLeft = double.MaxValue;
            minTop = double.MaxValue;
            minDeltaHorizontal = double.MaxValue;
            minDeltaVertical = double.MaxValue;

            foreach (var item in selectedItems)
            {
                double left = Canvas.GetLeft(item);
                double top = Canvas.GetTop(item);

                minLeft = double.IsNaN(left) ? 0 : Math.Min(left, minLeft);
                minTop = double.IsNaN(top) ? 0 : Math.Min(top, minTop);

                double actualWidth = item.ActualWidth;
                if (!Double.IsNaN(item.Width)) if (item.Width > item.ActualWidth) actualWidth = item.Width;
                double actualHeight = item.ActualHeight;
                if (!Double.IsNaN(item.Height)) if (item.Height > item.ActualHeight) actualHeight = item.Height;

                minDeltaVertical = Math.Min(minDeltaVertical, actualHeight - item.MinHeight);
                minDeltaHorizontal = Math.Min(minDeltaHorizontal, actualWidth - item.MinWidth);
            }
        }
	}
}
