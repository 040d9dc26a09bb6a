/*
 * Hosts the schedule grid MyScheduler in a docking LayoutPanel and passes user actions to it and
 * to the shared App object. Clipboard commands act on the grid directly. The day-navigation
 * buttons change dates in the static ScheduleSettings and, when the main window W1 exists, call
 * its regardeModif before moving a date and its updateGrille afterwards to redraw.
 * ScheduleSettings.MasterMode picks which date moves: startDay, the test day startDayTest, or a
 * start date that wraps between 1900-02-01 and 1900-02-07. A companion value converter starts
 * property instantiation on a background task scheduler and returns null at once.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using QuaviZo.sources;
using System.Windows.Media.Animation;
using DevExpress.Xpf.Core;
using System.Threading;
using System.Globalization;
using System.Windows.Interop;
using Microsoft.Win32;
using System.Windows.Threading;
using System.ServiceProcess;
using System.Xml.Linq;
using System.Timers;
using System.Security.Authentication;
using DevExpress.Xpf.Docking;
using System.Threading.Tasks;
using System.Net.Http;
using Microsoft.Identity.Client;
using DevExpress.Xpf.Printing;
using DevExpress.XtraPrinting;
using System.Xml.Serialization;

namespace QuaviZo
{
    /// <summary>
    /// Logique d'interaction pour schedulerWindow.xaml
    /// </summary>
    /// 
    public partial class schedulerWindow : LayoutPanel
    {
        /// <summary>
        /// Set in the constructor from Application.Current; every handler below uses it for shared
        /// state, so the panel assumes the running application is an App.
        /// </summary>
        public App myApp;

        /// <summary>
        /// Read-only from outside: the public getter reads SEProperty, while the internal setter
        /// writes through the private SEPropertyKey, which WPF requires for read-only dependency
        /// properties.
        /// </summary>
        public SElement SE
        {
            get { return (SElement)GetValue(SEProperty); }
            internal set { SetValue(SEPropertyKey, value); }
        }

        /// <summary>
        /// Bound from XAML through DataContext = this. The constructor fills it with a message text
        /// before InitializeComponent, so the first binding already sees a value.
        /// </summary>
        public string ScheduleLevelName
        {
            get { return (string)GetValue(ScheduleLevelNameProperty); }
            internal set { SetValue(ScheduleLevelNamePropertyKey, value); }
        }

        //Properties
        public myBool SEMode { get; set; }

        // Using a DependencyProperty as the backing store for SE

        private static readonly DependencyPropertyKey SEPropertyKey
                    = DependencyProperty.RegisterReadOnly("SE", typeof(SElement), typeof(schedulerWindow), new UIPropertyMetadata(null));
        /// <summary>
        /// Public identifier of the read-only SE property, taken from its key so bindings can read
        /// it but only holders of the key can set it.
        /// </summary>
        public static readonly DependencyProperty SEProperty
            = SEPropertyKey.DependencyProperty;

        // Using a DependencyProperty as the backing store for ScheduleLevelName

        private static readonly DependencyPropertyKey ScheduleLevelNamePropertyKey
                    = DependencyProperty.RegisterReadOnly("ScheduleLevelName", typeof(string), typeof(schedulerWindow), new UIPropertyMetadata(null));
        /// <summary>
        /// Public identifier of the read-only ScheduleLevelName property, exposed the same way as
        /// SEProperty.
        /// </summary>
        public static readonly DependencyProperty ScheduleLevelNameProperty
            = ScheduleLevelNamePropertyKey.DependencyProperty;

        /// <summary>
        /// Order matters: myApp must be assigned before ScheduleLevelName is looked up through it,
        /// and DataContext is set before InitializeComponent so XAML bindings resolve against this
        /// panel when it is built.
        /// </summary>
        public schedulerWindow()
        {
            SE = null;
            SEMode = new myBool();

            myApp = Application.Current as App;

            ScheduleLevelName = myApp.TELREVEX.getMessage(96);
            this.DataContext = this;
            InitializeComponent();

            // Lets the panel take part in drag and drop, so the Preview drag handlers and OnDrop
            // below get called.
            AllowDrop = true;

        }

        /// <summary>
        /// Clears the App's reference to this panel so later code that checks wschedulerWindow sees
        /// the panel as gone.
        /// </summary>
        private void onClosed(object sender, EventArgs e)
        {
            myApp.wschedulerWindow = null;
        }





        /// <summary>
        /// On systems where IsWinVistaOrHigher is false the handler returns without touching
        /// Effects; otherwise it masks the allowed effects down to Copy, so a drop never moves the
        /// source data.
        /// </summary>
        private void myPreviewDrop(object sender, DragEventArgs e)
        {
            if (!myApp.IsWinVistaOrHigher())
            { return; }
            e.Effects = e.AllowedEffects & DragDropEffects.Copy;
        }

        /// <summary>
        /// Unlike the drop handler, this one marks the event handled on supported systems so that
        /// inner elements do not override the Copy-only effect; on older systems Handled stays
        /// false and the event keeps routing.
        /// </summary>
        private void myPreviewDragOver(object sender, DragEventArgs e)
        {
            if (!myApp.IsWinVistaOrHigher())
            {
                e.Handled = false;
                return;
            }
            e.Effects = e.AllowedEffects & DragDropEffects.Copy;
            e.Handled = true;
        }

        /// <summary>
        /// Only sets Handled; the effect is left as the last DragOver or DragEnter set it.
        /// </summary>
        private void myPreviewDragLeave(object sender, DragEventArgs e)
        {
            if (!myApp.IsWinVistaOrHigher())
            {
                e.Handled = false;
                return;
            }
            e.Handled = true;
        }





        /// <summary>
        /// Same Copy-only masking as DragOver, applied when the drag first enters the panel.
        /// </summary>
        private void myPreviewDragEnter(object sender, DragEventArgs e)
        {
            if (!myApp.IsWinVistaOrHigher())
            {
                e.Handled = false;
                return;
            }
            e.Effects = e.AllowedEffects & DragDropEffects.Copy;
            var source = PresentationSource.FromVisual(this) as HwndSource;

            e.Handled = true;


        }


        /// <summary>
        /// Reads the dropped item in two tries: first a string in the Serializable format passed to
        /// DeserializeObjectStringOrNull, then, if that gave null or the format was absent, a
        /// myDragAndDropClass object placed directly in the data.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            myDragAndDropClass itemClass = null;
            if (e.Data.GetDataPresent(DataFormats.Serializable))
            {
                string serializedObj = e.Data.GetData(DataFormats.Serializable) as string;
                if (serializedObj != null)
                {
                    itemClass = new myDragAndDropClass();
                    itemClass =
                        (myDragAndDropClass)myApp.TELREVEX.DeserializeObjectStringOrNull(serializedObj, itemClass);
                }
            }
            if (itemClass == null)
            {
                itemClass = e.Data.GetData(typeof(myDragAndDropClass)) as myDragAndDropClass;
            }
        }


        /// <summary>
        /// Rebuilds the grid on resize only when the main window exists, reports readyToUpdateSize
        /// and the app is in Connect mode. The main window's regardeModif and updateGrille run only
        /// when MyScheduler.updateGrid returns 1.
        /// </summary>
        private void mySizeChanged(object sender, SizeChangedEventArgs e)
        {
            if ((myApp.W1 != null) && (myApp.W1.readyToUpdateSize))
            {
                if (myApp.SEMode.Connect)
                {
                    int q = MyScheduler.updateGrid(1, false, 2);
                    if (q == 1)
                    {
                        myApp.W1.regardeModif(1, false);
                        myApp.W1.updateGrille(1, true, 8);
                    }
                }
            }
        }

        /// <summary>
        /// Marking the request handled stops it from bubbling to an enclosing scroll viewer, so
        /// selecting or focusing an element inside the grid does not scroll the view.
        /// </summary>
        private void myRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }





        /// <summary>
        /// Unless neSelectionnePasRibbon is set, loading the panel shows menu 0 and selects the
        /// MenuPrincipal ribbon page. The flag is reset afterwards, so setting it skips that ribbon
        /// change for one load only.
        /// </summary>
        private void onLoaded(object sender, RoutedEventArgs e)
        {
           if (!myApp.neSelectionnePasRibbon) 
            {
                myApp.showMenu(0);
                if (myApp.W1 != null)
                myApp.W1.Ribbon.SelectedPageName = "MenuPrincipal";
                if (myApp.W1 != null)
                    myApp.W1.Ribbon.SelectedPage = myApp.W1.MenuPrincipal;
            }
            myApp.neSelectionnePasRibbon = false;

        }

        public void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MyScheduler.CopyCurrentSelection1();
        }

        /// <summary>
        /// Disabled whenever not in Connect mode. Otherwise it scans the grid children from last to
        /// first and enables Copy at the first selected SchedulerContentElement; if none is found
        /// it falls back to whether SelectionService holds any selection.
        /// </summary>
        public void Copy_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!myApp.SEMode.Connect)
            {
                e.CanExecute = false;
                return;
            }
        
            if (this.MyScheduler.Children.Count > 0) { 
                for (int i = MyScheduler.Children.Count - 1; i >= 0; i--)
                {
                    UIElement pel = MyScheduler.Children[i];

                    if (pel is SchedulerContentElement)
                    {
                        SchedulerContentElement pel1 = pel as SchedulerContentElement;
                        if (pel1.IsSelected)
                        {
                            e.CanExecute = true;
                            return;
                        }
                    }
                }
            }
            e.CanExecute = (this.MyScheduler.SelectionService.CurrentSelection.Count() > 0);
        }

        /// <summary>
        /// Picks a 1-based day column from the mouse X position and pastes into it. Example with
        /// TimeRulerWidth 50, DayColumnWidth 100, DayNumber 7: X = 275 gives 225 past the ruler,
        /// column index 2, pasted into column 3; X = 40 gives 1; X = 900 is clamped to index 6,
        /// giving 7.
        /// </summary>
        public void Paste_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            int colonne = 0;

            //  il faut savoir d'ou en part le clic  y<0?
            Point position = Mouse.GetPosition(MyScheduler);
            // A pointer above the grid's top edge does not map to a day, so the column already
            // selected is used, and nothing is pasted when that column is not positive.
            if (position.Y < 0)
            {
                int col = MyScheduler.getColonneSelectionnee();
                if (col > 0)
                {
                    MyScheduler.PasteClipBoard(col);
                }
                return;
            }

            double posla = position.X - ScheduleSettings.TimeRulerWidth;
            if (posla <= 0) colonne = 0;
            else
            {
                colonne = (int)(posla / ScheduleSettings.DayColumnWidth);
                if (colonne >= ScheduleSettings.DayNumber)
                {
                    colonne = ScheduleSettings.DayNumber - 1;
                }
            }
            colonne = colonne + 1;

            int colonne1 = MyScheduler.getColonneSelectionnee();
            // Selecting the column first when it differs makes the pasted content land in the
            // column that is then shown as selected.
            if (colonne != colonne1)
            {
                MyScheduler.selectionneSchedule(colonne);
            }


            MyScheduler.PasteClipBoard(colonne);
        }

        /// <summary>
        /// Enabled only in Connect mode and only when the clipboard holds data in the Serializable
        /// format.
        /// </summary>
        public void Paste_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!myApp.SEMode.Connect)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = System.Windows.Clipboard.ContainsData(DataFormats.Serializable);

        }

        public void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MyScheduler.DeleteCurrentSelection1();
        }

        /// <summary>
        /// Copy must run before Delete; in the other order the selection would already be gone and
        /// nothing would reach the clipboard.
        /// </summary>
        public void Cut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MyScheduler.CopyCurrentSelection1();
            MyScheduler.DeleteCurrentSelection1();
        }



        private void splitterButtonUp(object sender, MouseButtonEventArgs e)
        {
            MessageBox.Show("splitterButtonUp");
        }

        /// <summary>
        /// Moves the shown day back by one day (864000000000 ticks, 24 hours at 100 ns per tick),
        /// choosing the date by MasterMode, with regardeModif called before the change and
        /// updateGrille after.
        /// </summary>
        private void clickJourneeMoins(object sender, RoutedEventArgs e)
        {
            switch (ScheduleSettings.MasterMode)
            {
                case 0:
                    if (myApp.W1 != null)
                    myApp.W1.regardeModif(0, false);
                    long jour = ScheduleSettings.startDay.Ticks;
                    jour = jour - (long)864000000000L;
                    ScheduleSettings.startDay = new DateTime(jour);
                    // 1900-01-01 is the value startDayTest gets when no test day was chosen, so
                    // the test day moves along with startDay only when one has been set.
                    if (ScheduleSettings.startDayTest != new DateTime(1900, 1, 1))
                    {
                        jour = ScheduleSettings.startDayTest.Ticks;
                        jour = jour - (long)864000000000L;
                        ScheduleSettings.startDayTest = new DateTime(jour);
                    }
                    if (myApp.W1 != null)
                    myApp.W1.updateGrille(1, false, 9);
                    break;
                case 2:
                    if (myApp.W1 != null)
                    myApp.W1.regardeModif(0, false);
                    // Mode 2 wraps: stepping back from 1900-02-01 jumps to 1900-02-07 instead of
                    // leaving that seven-date range.
                    if (ScheduleSettings.startDay == new DateTime(1900, 02, 01))
                    { 
                        ScheduleSettings.startDay = new DateTime(1900, 02, 07);
                    }
                    else
                    { 
                        jour = ScheduleSettings.startDay.Ticks;
                        jour = jour - (long)864000000000L;
                        ScheduleSettings.startDay = new DateTime(jour);
                    }
                    if (myApp.W1 != null)
                    myApp.W1.updateGrille(1, false, 10);
                    break;
                default:
                    //pour l'horraire de test
                    if (ScheduleSettings.startDayTest != new DateTime(1900, 1, 1))
                    {
                        if (myApp.W1 != null)
                        myApp.W1.regardeModif(0, false);
                        jour = ScheduleSettings.startDayTest.Ticks;
                        jour = jour - (long)864000000000L;
                        ScheduleSettings.startDayTest = new DateTime(jour);
                        if (myApp.W1 != null)
                        myApp.W1.updateGrille(1, false, 11);
                        myApp.updateScheduleGroup(false);
                    }
                    else
                        myApp.TELREVEXMessageBox(myApp.TELREVEX.getMessage(327));
                    break;

            }
        }

        /// <summary>
        /// Mirror of clickJourneeMoins that adds one day instead, with the same MasterMode cases
        /// and the same 1900-01-01 check on startDayTest.
        /// </summary>
        private void clickJourneePlus(object sender, RoutedEventArgs e)
        {
            switch (ScheduleSettings.MasterMode)
            {
                case 0:
                    if (myApp.W1 != null)
                    myApp.W1.regardeModif(0, false);
                    long jour = ScheduleSettings.startDay.Ticks;
                    jour = jour + (long)864000000000L;
                    ScheduleSettings.startDay = new DateTime(jour);
                    if (ScheduleSettings.startDayTest != new DateTime(1900, 1, 1))
                    {
                        jour = ScheduleSettings.startDayTest.Ticks;
                        jour = jour + (long)864000000000L;
                        ScheduleSettings.startDayTest = new DateTime(jour);
                    }
                    if (myApp.W1 != null)
                    myApp.W1.updateGrille(1, false, 12);
                    break;
                case 2:
                    if (myApp.W1 != null)
                    myApp.W1.regardeModif(0, false);

                    // Mode 2 wraps forward: stepping past 1900-02-07 returns to 1900-02-01.
                    if (ScheduleSettings.startDay == new DateTime(1900, 02, 07))
                    {
                        ScheduleSettings.startDay = new DateTime(1900, 02, 01);
                    }
                    else
                    {
                        jour = ScheduleSettings.startDay.Ticks;
                        jour = jour + (long)864000000000L;
                        ScheduleSettings.startDay = new DateTime(jour);
                    }
                    if (myApp.W1 != null)
                    myApp.W1.updateGrille(1, false, 13);
                    break;
                default:
                    //pour l'horraire de test
                    if (ScheduleSettings.startDayTest != new DateTime(1900, 1, 1))
                    {
                        if (myApp.W1 != null)
                        myApp.W1.regardeModif(0, false);
                        jour = ScheduleSettings.startDayTest.Ticks;
                        jour = jour + (long)864000000000L;
                        ScheduleSettings.startDayTest = new DateTime(jour);
                        if (myApp.W1 != null)
                        myApp.W1.updateGrille(1, false, 14);
                        myApp.updateScheduleGroup(false);
                    }
                    else
                        myApp.TELREVEXMessageBox(myApp.TELREVEX.getMessage(327));

                    break;

            }
        }

        /// <summary>
        /// Asks for a date in a modal dialog owned by the main window; com == 1 means the user
        /// confirmed it.
        /// </summary>
        private void journeeChoisirClick(object sender, RoutedEventArgs e)
        {
            {
                switch (ScheduleSettings.MasterMode)
                {
                    case 0:
                        AskOneDate d1 = new AskOneDate(myApp.TELREVEX.getMessage(284));
                        d1.Owner = Application.Current.MainWindow;
                        d1.ShowDialog();
                        // In mode 0 regardeModif runs only after the date is confirmed, and a
                        // cancelled dialog leaves startDay and the grid unchanged.
                        if (d1.com == 1)
                        {
                            if (myApp.W1 != null)
                            myApp.W1.regardeModif(1, false);
                            ScheduleSettings.startDay = d1.res;
                            if (myApp.W1 != null)
                            myApp.W1.updateGrille(1, false, 15);
                        }
                        break;
                    case 1:
                        if (myApp.W1 != null)
                            myApp.W1.regardeModif(1, false);
                        AskOneDate d2 = new AskOneDate(myApp.TELREVEX.getMessage(887));
                        d2.Owner = Application.Current.MainWindow;
                        d2.ShowDialog();
                        if (d2.com == 1)
                        {
                            ScheduleSettings.startDayTest = d2.res;
                        }
                        else
                        {
                            // In modes 1 and 2 a cancelled dialog clears the test day back to
                            // 1900-01-01, and the grid and schedule group are refreshed either
                            // way.
                            ScheduleSettings.startDayTest = new DateTime(1900, 1, 1);
                        }
                        if (myApp.W1 != null)
                        myApp.W1.updateGrille(1, false, 16);
                        myApp.updateScheduleGroup(false);
                        break;
                    case 2:
                        if (myApp.W1 != null)
                            myApp.W1.regardeModif(1, false);
                        AskOneDate d3 = new AskOneDate(myApp.TELREVEX.getMessage(887));
                        d3.Owner = Application.Current.MainWindow;
                        d3.ShowDialog();
                        if (d3.com == 1)
                        {
                            // Moves the chosen date back to the Monday of its week: DayOfWeek
                            // counts Sunday as 0, so Sunday steps back 6 days and any other day
                            // steps back its value minus 1. Example: a Wednesday (3) goes back 2
                            // days.
                            int ii = (int)d3.res.DayOfWeek;
                            if (ii == 0) ii = 6;
                            else ii = ii - 1;
                            d3.res = d3.res.AddDays(-ii);
                            ScheduleSettings.startDayTest = d3.res;
                        }
                        else
                        {
                            ScheduleSettings.startDayTest = new DateTime(1900, 1, 1);
                        }
                        if (myApp.W1 != null)
                        myApp.W1.updateGrille(1, false, 17);
                        myApp.updateScheduleGroup(false);
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the date to today at midnight: Year, Month and Day are copied from DateTime.Now so
        /// the time of day is dropped. Mode 0 sets startDay; every other mode sets startDayTest and
        /// refreshes the schedule group.
        /// </summary>
        private void journeeChoisirAujourdhuiClick(object sender, RoutedEventArgs e)
        {
            switch (ScheduleSettings.MasterMode)
            {
                case 0:
                    if (myApp.W1 != null)
                    myApp.W1.regardeModif(1, false);
                    DateTime nowc = DateTime.Now;
                    ScheduleSettings.startDay = new DateTime(nowc.Year, nowc.Month, nowc.Day);
                    if (myApp.W1 != null)
                    myApp.W1.updateGrille(1, false, 18);
                    break;
                default:
                    if (myApp.W1 != null)
                    myApp.W1.regardeModif(1, false);
                    DateTime now = DateTime.Now;
                    ScheduleSettings.startDayTest = new DateTime(now.Year, now.Month, now.Day);
                    if (myApp.W1 != null)
                    myApp.W1.updateGrille(1, false, 19);
                    myApp.updateScheduleGroup(false);
                    break;
            }
        }

        private void clickElementMoins(object sender, RoutedEventArgs e)
        {
            MyScheduler.clickElementMoins();
        }

        private void clickElementPlus(object sender, RoutedEventArgs e)
        {
            MyScheduler.clickElementPlus();
        }

        /// <summary>
        /// Mouse handler that opens schedule properties through the main window, doing nothing when
        /// W1 does not exist.
        /// </summary>
        private void DBJ0(object sender, MouseButtonEventArgs e)
        {
            if (myApp.W1 != null)
            myApp.W1.ScheduleProperties1();
        }

        /// <summary>
        /// Each OnSchedulePropertiesN selects column N first, then opens properties unless
        /// MasterMode is 1, where only the selection happens. The last argument is 57 + N, so
        /// column 4 passes 61.
        /// </summary>
        private void OnScheduleProperties1(object sender, RoutedEventArgs e)
        {
            MyScheduler.selectionneSchedule(1);
            switch (ScheduleSettings.MasterMode)
            {
                case 1:
                    return;
            }
            myApp.openProperties(3, 0, 1, 58);
        }

        private void OnScheduleProperties2(object sender, RoutedEventArgs e)
        {
            if (MyScheduler==null) return;
            MyScheduler.selectionneSchedule(2);
            switch (ScheduleSettings.MasterMode)
            {
                case 1:
                    return;
            }
            myApp.openProperties(3, 0, 2, 59);
        }

        private void OnScheduleProperties3(object sender, RoutedEventArgs e)
        {
            if (MyScheduler == null) return;
            MyScheduler.selectionneSchedule(3);
            switch (ScheduleSettings.MasterMode)
            {
                case 1:
                    return;
            }
            myApp.openProperties(3, 0, 3, 60);
        }

        private void OnScheduleProperties4(object sender, RoutedEventArgs e)
        {
            if (MyScheduler == null) return;
            MyScheduler.selectionneSchedule(4);
            switch (ScheduleSettings.MasterMode)
            {
                case 1:
                    return;
            }
            myApp.openProperties(3, 0, 4, 61);
        }

        private void OnScheduleProperties5(object sender, RoutedEventArgs e)
        {
            if (MyScheduler == null) return;
            MyScheduler.selectionneSchedule(5);
            switch (ScheduleSettings.MasterMode)
            {
                case 1:
                    return;
            }
            myApp.openProperties(3, 0, 5, 62);
        }

        private void OnScheduleProperties6(object sender, RoutedEventArgs e)
        {
            if (MyScheduler == null) return;
            MyScheduler.selectionneSchedule(6);
            switch (ScheduleSettings.MasterMode)
            {
                case 1:
                    return;
            }
            myApp.openProperties(3, 0, 6, 63);
        }

        private void OnScheduleProperties7(object sender, RoutedEventArgs e)
        {
            if (MyScheduler == null) return;
            MyScheduler.selectionneSchedule(7);
            switch (ScheduleSettings.MasterMode)
            {
                case 1:
                    return;
            }
            myApp.openProperties(3, 0, 7, 64);
        }

        private void myScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {

        }
    }



    /// <summary>
    /// Binding converter that never produces a value itself: Convert starts background work on the
    /// bound object and returns null, and ConvertBack throws.
    /// </summary>
    public class InstantiatePropertyAsyncConverter : IValueConverter
    {
        /// <summary>
        /// Created on first read of the TaskScheduler property and then reused for every later
        /// Convert call on this converter instance.
        /// </summary>
        private TaskScheduler _taskScheduler;



        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The SynchronizationContext of the calling thread is captured here and passed as the
            // task state, so InstantiateProperty gets the context of the thread that ran the
            // binding.
            Task.Factory.StartNew(context =>
            {
                var fullLoadable = value as IInstantiateProperty;
                if (fullLoadable != null)
                {
                    // The converter parameter names the property when it is a string; otherwise
                    // PropertyName is used. Values that do not implement IInstantiateProperty are
                    // ignored.
                    fullLoadable.InstantiateProperty(parameter as string ?? PropertyName, culture, (SynchronizationContext)context);
                }
            }, SynchronizationContext.Current, CancellationToken.None, TaskCreationOptions.None, TaskScheduler);

            // Returning null at once means the binding target gets null until the bound object
            // updates itself.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public string PropertyName { get; set; }
        public int MaxConcurrentLevel { get; set; }
        public bool UseQueue { get; set; }
        /// <summary>
        /// Each read sets UseQueue to true and MaxConcurrentLevel to 4 before the lazy creation, so
        /// the scheduler built on the first read is a QueuedTaskScheduler over
        /// TaskScheduler.Default that runs at most four tasks at once; every later read returns
        /// that same instance.
        /// </summary>
        public TaskScheduler TaskScheduler
        {
            get
            {
                UseQueue = true;
                MaxConcurrentLevel = 4;
                return LazyInitializer.EnsureInitialized(ref _taskScheduler, () => (TaskScheduler)(UseQueue ? new System.Threading.Tasks.Schedulers.QueuedTaskScheduler(TaskScheduler.Default, MaxConcurrentLevel) : new System.Threading.Tasks.Schedulers.StackedTaskScheduler(TaskScheduler.Default, MaxConcurrentLevel)));
            }
        }
    }
}
