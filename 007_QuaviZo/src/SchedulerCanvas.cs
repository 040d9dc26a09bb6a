using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using QuaviZo.Controls;
using QuaviZo.sources;

namespace QuaviZo
{
    /// <summary>
    /// The schedule grid of schedulerWindow: one column per day shown (ScheduleSettings.DayNumber,
    /// DayColumnWidth wide, after the TimeRulerWidth hour ruler), time running down
    /// (TimeSlotSliceHeight pixels per TimeSlot seconds, as the drag and resize thumbs count).
    /// Each block of each day's schedule (App.TVT.tvt.sl, hB) is a SchedulerContentElement
    /// holding a SchedulerElement. The first child (maGrid in the XAML) is the background.
    /// </summary>
    public class SchedulerCanvas : Canvas
    {
        public static RoutedCommand SEI_BringToTop = new RoutedCommand();
        public static RoutedCommand SEI_Edit = new RoutedCommand();
        public static RoutedCommand SEI_BringToBottom = new RoutedCommand();
        public static RoutedCommand SEI_BringUp = new RoutedCommand();
        public static RoutedCommand SEI_BringDown = new RoutedCommand();

        private App myApp;
        private readonly SelectionService selectionService = new SelectionService();
        public SelectionService SelectionService { get { return selectionService; } }

        /// <summary>The day column selected, 1 to DayNumber; 0 when none is.</summary>
        public int selSchedule = 0;

        private static ControlTemplate contentTemplate;
        private static ControlTemplate elementTemplate;

        public SchedulerCanvas()
        {
            myApp = Application.Current as App;
            Background = Brushes.White;
            Focusable = true;
        }

        private List<Schedule> schedules
        {
            get { return (myApp != null && myApp.TVT != null && myApp.TVT.tvt != null) ? myApp.TVT.tvt.sl : null; }
        }

        private Grid background
        {
            get { return Children.Count > 0 ? Children[0] as Grid : null; }
        }

        private double secondsToPixels(double seconds)
        {
            return seconds * ScheduleSettings.TimeSlotSliceHeight / ScheduleSettings.TimeSlot;
        }

        private DateTime dayStart(DateTime t)
        {
            return t.Date.AddHours(ScheduleSettings.startHour);
        }

        /// <summary>Redraws the background and the elements.</summary>
        public void updateGrid()
        {
            drawBackground();
            updateSchedulerElements(true);
        }

        /// <summary>
        /// Fits the day columns to the width shown. Returns 1 when the width changed (the caller then
        /// redraws the schedules), 0 otherwise.
        /// </summary>
        public int updateGrid(int mode, bool fl, int appel)
        {
            FrameworkElement host = Parent as FrameworkElement;
            if (host == null || host.ActualWidth <= ScheduleSettings.TimeRulerWidth || ScheduleSettings.DayNumber <= 0) return 0;
            double w = Math.Floor((host.ActualWidth - ScheduleSettings.TimeRulerWidth - SystemParameters.VerticalScrollBarWidth) / ScheduleSettings.DayNumber);
            if (w < 40 || w == ScheduleSettings.DayColumnWidth) return 0;
            ScheduleSettings.DayColumnWidth = w;
            return 1;
        }

        private void drawBackground()
        {
            double totalHeight = secondsToPixels(ScheduleSettings.nbHours * 3600.0);
            Width = ScheduleSettings.TimeRulerWidth + ScheduleSettings.DayNumber * ScheduleSettings.DayColumnWidth;
            Height = totalHeight;
            Grid g = background;
            if (g == null) return;
            g.Children.Clear();
            g.Width = Width;
            g.Height = Height;
            for (int h = 0; h < ScheduleSettings.nbHours; h++)
            {
                double y = secondsToPixels(h * 3600.0);
                g.Children.Add(new Border { BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(0, 1, 0, 0), VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, y, 0, 0) });
                g.Children.Add(new TextBlock { Text = ((ScheduleSettings.startHour + h) % 24).ToString("00") + ":00", VerticalAlignment = VerticalAlignment.Top, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(2, y, 0, 0) });
            }
            for (int d = 0; d < ScheduleSettings.DayNumber; d++)
            {
                g.Children.Add(new Border
                {
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(1, 0, 0, 0),
                    Background = (d + 1 == selSchedule) ? Brushes.AliceBlue : Brushes.Transparent,
                    Width = ScheduleSettings.DayColumnWidth,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(ScheduleSettings.TimeRulerWidth + d * ScheduleSettings.DayColumnWidth, 0, 0, 0)
                });
            }
        }

        /// <summary>Orders each slot list by start and cuts the day into blocks (hB), one a slot.</summary>
        private static void calculeHB(Schedule s)
        {
            s.sel = s.sel.OrderBy(x => x.StartTime).ToList();
            hourBlockList hb = new hourBlockList();
            foreach (SElement se in s.sel)
            {
                hb.hbl.Add(new hourBlockSE { _start = se.StartTime, _end = se.EndTime, _se = se });
            }
            s.hB = hb;
        }

        public void updateSchedulerElements()
        {
            updateSchedulerElements(true);
        }

        /// <summary>
        /// Rebuilds the elements of the days shown; with recalcule the blocks (hB) of each schedule
        /// are computed again from its slots first.
        /// </summary>
        public void updateSchedulerElements(bool recalcule)
        {
            selectionService.ClearSelection();
            for (int i = Children.Count - 1; i >= 1; i--) Children.RemoveAt(i);
            List<Schedule> sl = schedules;
            if (sl == null) return;
            for (int n = 0; n < sl.Count && n < ScheduleSettings.DayNumber; n++)
            {
                Schedule s = sl[n];
                if (s == null) continue;
                if (recalcule || s.hB == null) calculeHB(s);
                Dictionary<SElement, int> parts = new Dictionary<SElement, int>();
                foreach (hourBlock b in s.hB.hbl)
                {
                    if (b._se == null) continue;
                    hourBlockSE hbse = b as hourBlockSE ?? new hourBlockSE { _start = b._start, _end = b._end, _se = b._se };
                    int part;
                    parts.TryGetValue(b._se, out part);
                    parts[b._se] = part + 1;
                    addElement(n + 1, part, hbse);
                }
            }
        }

        /// <summary>Redraws the elements that show the slot se.</summary>
        public void updateSchedulerElements(SElement se, SEItem sei)
        {
            foreach (SchedulerElement e in elements().Where(x => x.hbSE != null && x.hbSE._se == se)) refreshList(e);
        }

        /// <summary>Redraws the lists of the elements that hold the entry sei.</summary>
        public void updateSEItem(SEItem sei)
        {
            foreach (SchedulerElement e in elements().Where(x => x.hbSE != null && x.hbSE._se != null && x.hbSE._se.seil.Contains(sei))) refreshList(e);
        }

        /// <summary>Redraws the lists of all elements, after a group they may play has changed.</summary>
        public void updateGroupDansSE(ScheduleGroups sg)
        {
            foreach (SchedulerElement e in elements()) refreshList(e);
        }

        private static void refreshList(SchedulerElement e)
        {
            if (e.mListBox != null) e.mListBox.Items.Refresh();
        }

        private IEnumerable<SchedulerElement> elements()
        {
            return Children.OfType<SchedulerContentElement>().Select(c => c.Content as SchedulerElement).Where(e => e != null);
        }

        private void addElement(int column, int part, hourBlockSE hbse)
        {
            SchedulerElement e = new SchedulerElement { schedule = column, PartH = part, hbSE = hbse, DataContext = hbse };
            e.Template = ElementTemplate();
            SchedulerContentElement c = new SchedulerContentElement { Content = e, hbSE = hbse };
            c.Template = ContentTemplate();
            Children.Add(c);
            placeElement(c);
        }

        private void placeElement(SchedulerContentElement c)
        {
            hourBlockSE hb = c.hbSE;
            SchedulerElement e = c.Content as SchedulerElement;
            double top = secondsToPixels(hb._start.Subtract(dayStart(hb._start)).TotalSeconds);
            double h = secondsToPixels(hb._end.Subtract(hb._start).TotalSeconds);
            if (hb.extended != 0) h = h * hb.height;
            c.MinHeight = 10;
            c.Height = Math.Max(h, c.MinHeight);
            c.Width = ScheduleSettings.DayColumnWidth - 4;
            SetLeft(c, ScheduleSettings.TimeRulerWidth + (e.schedule - 1) * ScheduleSettings.DayColumnWidth + 2);
            SetTop(c, Math.Max(0, top));
        }

        /// <summary>Puts the elements of the blocks of hB at their new times.</summary>
        public void updateSCEFromHB(hourBlockList hB)
        {
            if (hB == null) return;
            foreach (hourBlock b in hB.hbl)
            {
                foreach (SchedulerContentElement c in Children.OfType<SchedulerContentElement>().Where(x => x.hbSE != null && x.hbSE._se == b._se))
                {
                    c.hbSE._start = b._start;
                    c.hbSE._end = b._end;
                    placeElement(c);
                }
            }
        }

        public void putZIndex(SchedulerContentElement c, int z)
        {
            SetZIndex(c, z);
        }

        /// <summary>Clears the entries selected in the elements' lists, but in keep.</summary>
        public void RemoveSelectionListBox(ListBox keep, bool toutes)
        {
            foreach (SchedulerElement e in elements())
            {
                if (e.mListBox == null || e.mListBox == keep) continue;
                if (toutes) e.mListBox.UnselectAll();
                else e.mListBox.SelectedIndex = -1;
            }
        }

        /// <summary>Selects the day column (1 to DayNumber) and shows it.</summary>
        public void selectionneSchedule(int colonne)
        {
            selSchedule = colonne;
            drawBackground();
        }

        public int getColonneSelectionnee()
        {
            return selSchedule;
        }

        /// <summary>
        /// Takes the slot times changed on the selected day (or the day of the selection) into its
        /// blocks and writes that schedule with its slots and their entries (effectueModifs); the
        /// slots of ids virer, taken off the day, are deleted.
        /// </summary>
        public void valideSE(List<int> virer = null)
        {
            List<Schedule> sl = schedules;
            if (sl == null) return;
            HashSet<int> columns = new HashSet<int>(selectionService.CurrentSelection.Select(c => (c.Content as SchedulerElement).schedule));
            if (columns.Count == 0 && selSchedule > 0) columns.Add(selSchedule);
            valiseAModif vm = new valiseAModif();
            if (virer != null) vm.SElementAVirer.AddRange(virer);
            foreach (int col in columns)
            {
                if (col < 1 || col > sl.Count) continue;
                Schedule s = sl[col - 1];
                calculeHB(s);
                vm.sl.Add(s);
            }
            if (myApp.TVT.tvtEVW != null) myApp.TVT.tvtEVW.effectueModifs(vm, myApp.user);
        }

        /// <summary>Puts the slots selected on the clipboard (myCopyClass type 2, as the playlist windows paste them).</summary>
        public void CopyCurrentSelection1()
        {
            myCopyClass copyObject = new myCopyClass { type = 2 };
            foreach (SchedulerContentElement c in selectionService.CurrentSelection)
            {
                SchedulerElement e = c.Content as SchedulerElement;
                if (e != null && e.PartH == 0 && !copyObject.lse.Contains(e.hbSE._se)) copyObject.lse.Add(e.hbSE._se);
            }
            if (copyObject.lse.Count == 0) return;
            Clipboard.Clear();
            Clipboard.SetData(DataFormats.Serializable, myApp.TELREVEX.SerializeObject(copyObject));
        }

        /// <summary>
        /// Adds the slots of the clipboard to the day column colonne (its own Schedule), at the same times of the day
        /// (1900-01-01, App.creeDate), as new slots with new entries (ids 0).
        /// </summary>
        public void PasteClipBoard(int colonne)
        {
            List<Schedule> sl = schedules;
            string data = Clipboard.ContainsData(DataFormats.Serializable) ? Clipboard.GetData(DataFormats.Serializable) as string : null;
            if (sl == null || colonne < 1 || colonne > sl.Count || data == null || data.Length <= 1) return;
            myCopyClass copied = myApp.TELREVEX.DeserializeObjectString(data, new myCopyClass());
            if (copied.type != 2) return;
            Schedule s = sl[colonne - 1];
            foreach (SElement copy in copied.lse)
            {
                copy.CompteurSE = 0;
                copy.ScheduleID = s.CompteurS;
                foreach (SEItem sei in copy._seil)
                {
                    sei.CompteurSEI = 0;
                    sei.SEID = 0;
                    sei.metArgument();
                }
                s.sel.Add(copy);
            }
            selectionService.ClearSelection();
            selSchedule = colonne;
            valideSE();
            updateSchedulerElements(true);
        }

        public void DeleteCurrentSelection1()
        {
            List<Schedule> sl = schedules;
            if (sl == null) return;
            List<SchedulerElement> sel = selectionService.CurrentSelection.Select(c => c.Content as SchedulerElement).Where(e => e != null).ToList();
            List<int> virer = new List<int>();
            foreach (SchedulerElement e in sel)
            {
                if (e.schedule >= 1 && e.schedule <= sl.Count && sl[e.schedule - 1].sel.Remove(e.hbSE._se) && e.hbSE._se.CompteurSE != 0) virer.Add(e.hbSE._se.CompteurSE);
            }
            valideSE(virer);
            updateSchedulerElements(true);
        }

        /// <summary>Zooms the time scale in.</summary>
        public void clickElementPlus()
        {
            if (ScheduleSettings.TimeSlotSliceHeight < 160) ScheduleSettings.TimeSlotSliceHeight *= 2;
            updateGrid();
        }

        /// <summary>Zooms the time scale out.</summary>
        public void clickElementMoins()
        {
            if (ScheduleSettings.TimeSlotSliceHeight > 5) ScheduleSettings.TimeSlotSliceHeight /= 2;
            updateGrid();
        }

        /// <summary>
        /// A press on an element selects it (Ctrl adds or removes it) and arms the selection for a
        /// move (moveFlag 1); a press on the grid clears the selection and selects the day under it.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            SchedulerContentElement c = findContent(e.OriginalSource as DependencyObject);
            if (c != null)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                {
                    if (c.IsSelected) selectionService.RemoveFromSelection(c);
                    else selectionService.AddToSelection(c);
                }
                else if (!c.IsSelected) selectionService.SelectItem(c);
                foreach (SchedulerContentElement s in selectionService.CurrentSelection) s.moveFlag = 1;
                selSchedule = (c.Content as SchedulerElement).schedule;
            }
            else
            {
                selectionService.ClearSelection();
                double x = e.GetPosition(this).X - ScheduleSettings.TimeRulerWidth;
                if (x > 0) selectionneSchedule(Math.Min((int)(x / ScheduleSettings.DayColumnWidth) + 1, ScheduleSettings.DayNumber));
            }
            Focus();
        }

        /// <summary>The end of a move or resize writes the day it changed.</summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            bool moved = selectionService.CurrentSelection.Any(c => c.moveFlag == 2);
            foreach (SchedulerContentElement c in selectionService.CurrentSelection) c.moveFlag = 0;
            if (moved)
            {
                valideSE();
                updateSchedulerElements(false);
            }
        }

        private SchedulerContentElement findContent(DependencyObject d)
        {
            while (d != null && !(d is SchedulerContentElement) && d != this)
            {
                d = (d is Visual) ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
            }
            return d as SchedulerContentElement;
        }

        /// <summary>
        /// The item: a DragThumb strip on top to move it, the element (PART_ContentPresenter) and
        /// a ResizeThumb at the bottom to change its duration; blue when selected.
        /// </summary>
        private static ControlTemplate ContentTemplate()
        {
            if (contentTemplate != null) return contentTemplate;
            FrameworkElementFactory root = new FrameworkElementFactory(typeof(Grid));
            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border), "bg");
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            border.SetValue(Border.BorderBrushProperty, Brushes.DimGray);
            border.SetValue(Border.BackgroundProperty, Brushes.LightYellow);
            root.AppendChild(border);
            FrameworkElementFactory presenter = new FrameworkElementFactory(typeof(ContentPresenter), "PART_ContentPresenter");
            presenter.SetValue(FrameworkElement.MarginProperty, new Thickness(1, 8, 1, 4));
            root.AppendChild(presenter);
            FrameworkElementFactory drag = new FrameworkElementFactory(typeof(DragThumb));
            drag.SetValue(FrameworkElement.HeightProperty, 8.0);
            drag.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Top);
            drag.SetValue(FrameworkElement.CursorProperty, Cursors.SizeAll);
            root.AppendChild(drag);
            FrameworkElementFactory resize = new FrameworkElementFactory(typeof(ResizeThumb));
            resize.SetValue(FrameworkElement.HeightProperty, 4.0);
            resize.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Bottom);
            resize.SetValue(FrameworkElement.CursorProperty, Cursors.SizeNS);
            root.AppendChild(resize);
            contentTemplate = new ControlTemplate(typeof(SchedulerContentElement)) { VisualTree = root };
            Trigger selected = new Trigger { Property = SchedulerContentElement.IsSelectedProperty, Value = true };
            selected.Setters.Add(new Setter(Border.BackgroundProperty, Brushes.LightSkyBlue, "bg"));
            contentTemplate.Triggers.Add(selected);
            return contentTemplate;
        }

        /// <summary>
        /// The element: a root grid (templated by the element) holding a grid with the slot's name
        /// and times above the list of its entries (mListBox).
        /// </summary>
        private static ControlTemplate ElementTemplate()
        {
            if (elementTemplate != null) return elementTemplate;
            FrameworkElementFactory root = new FrameworkElementFactory(typeof(Grid));
            FrameworkElementFactory grid = new FrameworkElementFactory(typeof(Grid));
            FrameworkElementFactory title = new FrameworkElementFactory(typeof(TextBlock), "PART_Title");
            title.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Top);
            grid.AppendChild(title);
            FrameworkElementFactory list = new FrameworkElementFactory(typeof(MultiTemplateListBox));
            list.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 16, 0, 0));
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("se.seil"));
            list.SetValue(ListBox.SelectionModeProperty, SelectionMode.Extended);
            list.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(listLoaded));
            grid.AppendChild(list);
            root.AppendChild(grid);
            elementTemplate = new ControlTemplate(typeof(SchedulerElement)) { VisualTree = root };
            return elementTemplate;
        }

        private static void listLoaded(object sender, RoutedEventArgs e)
        {
            ListBox lb = sender as ListBox;
            SchedulerElement se = lb.TemplatedParent as SchedulerElement;
            if (se == null || se.hbSE == null) return;
            se.mListBox = lb;
            TextBlock title = se.Template.FindName("PART_Title", se) as TextBlock;
            if (title != null && se.hbSE._se != null) title.Text = se.hbSE._se.SEName + " " + se.hbSE._start.ToString("HH:mm") + "-" + se.hbSE._end.ToString("HH:mm");
        }
    }
}
