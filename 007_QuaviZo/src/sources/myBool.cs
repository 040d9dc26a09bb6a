/*
 * Holds a set of bindable values. Each is a private backing field paired with a public property
 * whose setter goes through Set, so any PropertyChanged subscriber, such as a WPF binding, hears
 * of every assignment by property name. No property depends on another, and none checks its value:
 * the setter stores whatever it gets, so any range for the ints must be kept by callers. Booleans
 * start false, ints 0, dates DateTime.MinValue, the object null, and the two strings empty.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace QuaviZo.sources
{
    /// <summary>
    /// The bindable state of the program's screens (App.SEMode: connected, the screen shown, the
    /// hours and language being edited, the object whose properties are shown) and of the editors'
    /// bars (barreTempsVisiblity). Every change is notified.
    /// </summary>
    public class myBool : INotifyPropertyChanged
    {
        /// <summary>
        /// Every property follows this pattern: the getter reads the field directly, and the setter
        /// must go through Set, or bindings will not see the change.
        /// </summary>
        private bool _Connect;
        public bool Connect { get { return _Connect; } set { Set(ref _Connect, value); } }
        private bool _EveryWhereConnect;
        public bool EveryWhereConnect { get { return _EveryWhereConnect; } set { Set(ref _EveryWhereConnect, value); } }
        private bool _Shandra;
        public bool Shandra { get { return _Shandra; } set { Set(ref _Shandra, value); } }
        private bool _SuperModeRibbon;
        public bool SuperModeRibbon { get { return _SuperModeRibbon; } set { Set(ref _SuperModeRibbon, value); } }
        private bool _canFloat;
        public bool canFloat { get { return _canFloat; } set { Set(ref _canFloat, value); } }
        private int _evwSendMode;
        public int evwSendMode { get { return _evwSendMode; } set { Set(ref _evwSendMode, value); } }
        private bool _Schedule;
        public bool Schedule { get { return _Schedule; } set { Set(ref _Schedule, value); } }
        private bool _ScheduleGroup;
        public bool ScheduleGroup { get { return _ScheduleGroup; } set { Set(ref _ScheduleGroup, value); } }
        private bool _EDesign;
        public bool EDesign { get { return _EDesign; } set { Set(ref _EDesign, value); } }
        private bool _BDDWindow;
        public bool BDDWindow { get { return _BDDWindow; } set { Set(ref _BDDWindow, value); } }
        private bool _DashboardWindow;
        public bool DashboardWindow { get { return _DashboardWindow; } set { Set(ref _DashboardWindow, value); } }
        private bool _EveryWhere;
        public bool EveryWhere { get { return _EveryWhere; } set { Set(ref _EveryWhere, value); } }
        private bool _Survey;
        public bool Survey { get { return _Survey; } set { Set(ref _Survey, value); } }
        private bool _DASHBOARD;
        public bool DASHBOARD { get { return _DASHBOARD; } set { Set(ref _DASHBOARD, value); } }
        private bool _BDD;
        public bool BDD { get { return _BDD; } set { Set(ref _BDD, value); } }
        private int _Heure1;
        public int Heure1 { get { return _Heure1; } set { Set(ref _Heure1, value); } }
        private int _Heure2;
        public int Heure2 { get { return _Heure2; } set { Set(ref _Heure2, value); } }
        private int _Heure3;
        public int Heure3 { get { return _Heure3; } set { Set(ref _Heure3, value); } }
        private int _Langue;
        public int Langue { get { return _Langue; } set { Set(ref _Langue, value); } }
        private int _numEcranParam;
        public int numEcranParam { get { return _numEcranParam; } set { Set(ref _numEcranParam, value); } }
        private object _objectEcranParam;
        public object objectEcranParam { get { return _objectEcranParam; } set { Set(ref _objectEcranParam, value); } }
        private bool _ModeShowGrille;
        public bool ModeShowGrille { get { return _ModeShowGrille; } set { Set(ref _ModeShowGrille, value); } }
        private bool _showFontMenu;
        public bool showFontMenu { get { return _showFontMenu; } set { Set(ref _showFontMenu, value); } }
        private bool _showColorMenu;
        public bool showColorMenu { get { return _showColorMenu; } set { Set(ref _showColorMenu, value); } }
        private bool _Val;
        public bool Val { get { return _Val; } set { Set(ref _Val, value); } }
        /// <summary>
        /// Both strings start empty rather than null, so a text binding shows nothing until one is
        /// set; null can still be assigned later.
        /// </summary>
        private string _ModeModeTextDashMessages = "";
        public string ModeModeTextDashMessages { get { return _ModeModeTextDashMessages; } set { Set(ref _ModeModeTextDashMessages, value); } }
        private string _ModeModeTextDashMessages1 = "";
        public string ModeModeTextDashMessages1 { get { return _ModeModeTextDashMessages1; } set { Set(ref _ModeModeTextDashMessages1, value); } }
        /// <summary>
        /// Left unset, the dates hold DateTime.MinValue, not the current date.
        /// </summary>
        private DateTime _MDate1;
        public DateTime MDate1 { get { return _MDate1; } set { Set(ref _MDate1, value); } }
        private DateTime _MDate2;
        public DateTime MDate2 { get { return _MDate2; } set { Set(ref _MDate2, value); } }

        /// <summary>
        /// Raised once for each property assignment; WPF bindings subscribe to it through
        /// INotifyPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The compiler fills name with the calling property's name, so setting Langue raises
        /// PropertyChanged for "Langue". A call from outside a property setter would send that
        /// caller's name unless one is passed.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            // The value is stored before the event, so handlers that read the property already see
            // the new value. There is no equality check, so assigning the same value again still
            // raises the event.
            field = value;
            // The null-conditional call does nothing while no one has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
