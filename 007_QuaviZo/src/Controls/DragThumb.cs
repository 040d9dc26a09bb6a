/*
 * Turns drags of a scheduler item's thumb into time shifts of the selected items, or into an
 * outward drag-and-drop of that item. On each DragDelta the handler checks permission and clamps
 * the delta so the selection stays inside the canvas. It then converts the vertical pixels into
 * seconds rounded to whole minutes and writes the shifted times into the elements' old start and
 * end fields. Those fields go to the App's recalculeDureeOld, and the canvas is redrawn from the
 * schedule's hB when that returns 1. The item's moveFlag carries state between events: 1 is a dead
 * zone, 2 means moving, and 3 means the item was handed to drag-and-drop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using QuaviZo.sources;

namespace QuaviZo.Controls
{
	public class DragThumb : Thumb
	{
        /// <summary>
        /// Cached application instance; every permission check, date check, schedule lookup and
        /// serialization below goes through it.
        /// </summary>
        private App myApp;
        public DragThumb()
        {
            myApp = System.Windows.Application.Current as App;
            // Each DragDelta increment is handled on its own, and the only state kept between
            // increments is moveFlag on the data items.
            this.DragDelta += new DragDeltaEventHandler(DragThumb_DragDelta);
        }

        /// <summary>
        /// Starts a drag-and-drop that carries the item's SElement, wrapped as type 4 in mf4.
        /// </summary>
        private void fabriqueDragObject(SchedulerCanvas scheduler, SchedulerContentElement sce)
        {
            SElement se = sce.hbSE.se;
            myDragAndDropClass myDrop = new myDragAndDropClass();

            myDrop.type = 4;
            myDrop.mf4 = new myFourthDragObject();
            myDrop.mf4.SE = se;

            // On Vista or higher, the first visual child of the item's content presenter is
            // dragged, with the payload serialized under DataFormats.Serializable.
            if (myApp.IsWinVistaOrHigher())
            {
                var content = sce.Template.FindName("PART_ContentPresenter", sce) as ContentPresenter;
                if (content != null)
                {
                    var element = System.Windows.Media.VisualTreeHelper.GetChild(content, 0) as UIElement;
                    System.Windows.Point pointer = new Point(0d, 0d);

                    DragSourceHelper.DoDragDrop(element, pointer, DragDropEffects.Copy | DragDropEffects.Link,
                                                new KeyValuePair<string, object>(DataFormats.Serializable,
                                                                                 myApp.TELREVEX.SerializeObject(myDrop)));
                }
            }
            else
            {
                // Otherwise the plain WPF drag is started from the canvas with the object itself
                // and Copy only; DragDrop.DoDragDrop returns only when the drop ends.
                DragDrop.DoDragDrop(scheduler, myDrop, DragDropEffects.Copy);
            }
        }

        /// <summary>
        /// Walks up the visual tree from the control's parent, recursing until it finds an ancestor
        /// of type T; the control itself is never tested, and reaching the root returns null.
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

        void DragThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            SchedulerCanvas scheduler = DragThumb.FindParent<SchedulerCanvas>(this);

            // Without permission the event is marked handled, so nothing else reacts to the drag.
            if (!myApp.autoriseSElement(0, null))
            {
                e.Handled = true;
                return;
            }

            SchedulerContentElement item = DataContext as SchedulerContentElement;
            // moveFlag 3 means a drag-and-drop was already started for this item, so the event is
            // left unhandled and no time changes.
            if (item != null && item.moveFlag == 3)
            {
                // dragged in 3e manner ? so nothing
                return;
            }

            if (item != null && scheduler != null && item.IsSelected)
            {
                // Smallest Canvas left and top over the selection; an unset (NaN) position resets
                // the minimum to 0 at that point.
                double minleft = double.MaxValue;
                double mintop = double.MaxValue;

                var selectedItems = scheduler.SelectionService.CurrentSelection.OfType<SchedulerContentElement>();

                foreach (var item2 in selectedItems)
                {
                    double left = Canvas.GetLeft(item2);
                    double top = Canvas.GetTop(item2);

                    minleft = double.IsNaN(left) ? 0 : Math.Min(left, minleft);
                    mintop = double.IsNaN(top) ? 0 : Math.Min(top, mintop);
                }

                // Keeps every selected item at or past left and top 0: minleft 10 with a change of
                // -25 gives -10, while positive changes pass through unchanged.
                double deltaHorizontal = Math.Max(-minleft, e.HorizontalChange);
                double deltaVertical = Math.Max(-mintop, e.VerticalChange);

                // Converts pixels to seconds at TimeSlot seconds per TimeSlotSliceHeight pixels,
                // truncates the magnitude and rounds it to whole minutes, with remainders above 30
                // s rounding up: 89 s gives 60 and 91 s gives 120; negative values are rounded on
                // their absolute value.
                double newTotalSeconds = deltaVertical * ScheduleSettings.TimeSlot / (double)ScheduleSettings.TimeSlotSliceHeight;
                int newTotalSecondsInt = 0;
                if (newTotalSeconds < 0)
                {
                    newTotalSecondsInt = (int)(-newTotalSeconds);
                    newTotalSecondsInt = ((newTotalSecondsInt + 29) / 60) * 60;
                    newTotalSecondsInt = -newTotalSecondsInt;
                }
                else
                {
                    newTotalSecondsInt = (int)newTotalSeconds;
                    newTotalSecondsInt = ((newTotalSecondsInt + 29) / 60) * 60;
                }
                newTotalSeconds = newTotalSecondsInt;

                SElement ref_se = null;
                int n = -1;
                Schedule sID_sel = null;
                // retVal 1 means this event ends without changing any time.
                int retVal = 0;
                if (retVal == 0)
                {
                    double t_width;
                    double t_height;


                    // verify if move 3e dimension
                    foreach (var item2 in selectedItems)
                    {
                        // While any moveFlag 1 item has moved 15 px or less vertically, retVal
                        // stays 1 and nothing moves; only the sign of the horizontal delta is
                        // used.
                        if (item2.moveFlag == 1)
                        {
                            retVal = 1;

                            t_width = deltaHorizontal;
                            t_height = deltaVertical;
                            
                            // A pointer more than 20 px left of the dragged item's left edge
                            // (item, not item2) switches to an outward drag-and-drop, and retVal
                            // stays 1.
                            if (t_width < 0)
                            {
                                Point posPointerY = Mouse.GetPosition(scheduler);
                                double canvasLeftY = Canvas.GetLeft(item);
                                if (posPointerY.X >= 0 && canvasLeftY >= 0 && posPointerY.X < canvasLeftY && (canvasLeftY - posPointerY.X) > 20)
                                {
                                    item.moveFlag = 3;
                                    fabriqueDragObject(scheduler, item);
                                    break;
                                }
                            }
                            // To the right the pointer must be more than 20 px plus one day column
                            // width past the item's left edge; with a 100 px column that is 120
                            // px.
                            if (t_width > 0)
                            {
                                Point posPointerY = Mouse.GetPosition(scheduler);
                                double canvasLeftY = Canvas.GetLeft(item);
                                if (posPointerY.X >= 0 && canvasLeftY >= 0 && posPointerY.X > canvasLeftY 
                                    && (posPointerY.X - canvasLeftY) > 20 + ScheduleSettings.DayColumnWidth)
                                {
                                    item.moveFlag = 3;
                                    fabriqueDragObject(scheduler, item);
                                    break;
                                }
                            }
                            if (t_height < 0) t_height = -t_height;
                            // More than 15 px of vertical movement commits the move, so retVal
                            // returns to 0.
                            if (t_height > 15)
                            {
                                retVal = 0;
                                break;
                            }
                        }
                    }
                    if (retVal == 0)
                    {
                        // modify oldStart oldEnd 

                        foreach (var item2 in selectedItems)
                        {
                            // On the first committed delta the current times are kept as firstOld
                            // times, and all selected items become moveFlag 2 so later deltas skip
                            // the dead zone.
                            if (item2.moveFlag == 1)
                            {
                                SchedulerElement se2 = item2.Content as SchedulerElement;
                                se2.hbSE._se.firstOldStartTime = se2.hbSE._se._StartTime;
                                se2.hbSE._se.firstOldEndTime = se2.hbSE._se._EndTime;
                            }
                            item2.moveFlag = 2;
                            scheduler.putZIndex(item2, 9999);
                        }
                        foreach (var item2 in selectedItems)
                        {
                            SchedulerElement se2 = item2.Content as SchedulerElement;
                            if (se2 != null)
                            {
                                // The schedule (1-based) comes from the first SchedulerElement
                                // only; each of its elements gets old times equal to its current
                                // times, so only the shifted ones differ, and ref_se is its first
                                // element.
                                if (n == -1)
                                {
                                    n = se2.schedule - 1;
                                    if (n < myApp.TELREVEX.telrevex.sl.Count)
                                    {
                                        sID_sel = myApp.getSID(ref myApp.TELREVEX.telrevex.sl, n);

                                        for (int r = 0; r < sID_sel.sel.Count; r++)
                                        {
                                            var se3 = sID_sel.sel[r];

                                            if (ref_se == null) ref_se = se3;

                                            se3.oldStartTime = se3.StartTime;
                                            se3.oldEndTime = se3.EndTime;
                                        }
                                    }
                                }
                                // Only PartH 0 elements are shifted, keeping their duration by
                                // re-adding the original span; any other PartH stops the move.
                                if (se2.PartH == 0)
                                {
                                    SElement se = se2.hbSE.se;

                                    se.oldStartTime = se.StartTime;
                                    se.oldEndTime = se.EndTime;

                                    TimeSpan span = se.oldEndTime.Subtract(se.oldStartTime);
                                    se.oldStartTime = se.oldStartTime.AddSeconds(newTotalSeconds);
                                    // A rejected start or end date, or a shift that rounds to
                                    // zero, stops the move for the whole selection.
                                    if (myApp.verifieDate(se.oldStartTime, false))
                                    {
                                        se.oldEndTime = se.oldStartTime.AddTicks(span.Ticks);

                                        if (myApp.verifieDate(se.oldEndTime, true))
                                        {
                                            if (se.oldStartTime == se.StartTime && se.oldEndTime == se.EndTime)
                                            {
                                                retVal = 1;
                                            }
                                        }
                                        else
                                        {
                                            retVal = 1;
                                        }
                                    }
                                    else
                                    {
                                        retVal = 1;
                                    }
                                }
                                else retVal = 1;
                            }
                            if (retVal == 1)
                            {
                                break;
                            }
                        }
                        // No schedule found, for example a schedule number beyond sl, also stops
                        // the move.
                        if (sID_sel == null)
                        {
                            retVal = 1;
                        }
                        if (retVal == 0)
                        {
                            // Only a result of 1 leads to redrawing the canvas items from the
                            // schedule's hB.
                            if (myApp.recalculeDureeOld(sID_sel, ref_se) == 1)
                            {
                                scheduler.updateSCEFromHB(sID_sel.hB);
                            }
                        }
                    }
                }
                // Marked handled on every selected-item path, including rejected moves.
                e.Handled = true;
            }
        }
	}
}
