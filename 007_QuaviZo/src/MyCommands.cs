/*
 * Declares a holder of static RoutedCommand instances that menus, buttons or key bindings can
 * reference, for example from XAML through x:Static. A window attaches handlers to them with
 * CommandBinding entries. The class holds no logic, and each field is built once when the type
 * initializes. A command does nothing until an element on the route from the command target up to
 * the root has a CommandBinding for that exact instance. Matching is by object reference, so the
 * binding and the invoking control must read the same field. The regions only group fields in the
 * editor.
 */
using System.Windows.Input;

namespace QuaviZo
{
    /// <summary>
    /// An instance of this class carries no state, because every member is a static field.
    /// </summary>
    public class MyCommands
    {
        #region WindowsCommands

        /// <summary>
        /// These four are new objects, distinct from ApplicationCommands.Cut, Copy, Paste and
        /// Delete. The built-in handling in text controls and the standard keyboard shortcuts don't
        /// trigger them unless an InputBinding is added.
        /// </summary>
        public static RoutedCommand Cut = new RoutedCommand();
        public static RoutedCommand Copy = new RoutedCommand();
        public static RoutedCommand Paste = new RoutedCommand();
        public static RoutedCommand Delete = new RoutedCommand();

        /// <summary>
        /// These are also separate from ApplicationCommands.Undo and Redo, so a TextBox does not
        /// handle them with its own undo stack.
        /// </summary>
        public static RoutedCommand Undo = new RoutedCommand();
        public static RoutedCommand Redo = new RoutedCommand();

        /// <summary>
        /// Each field gets its own RoutedCommand made with the parameterless constructor, so it has
        /// no name, owner type or input gestures. Any shortcut key has to come from an InputBinding
        /// declared where the command is used.
        /// </summary>
        public static RoutedCommand ConnectDisconnect = new RoutedCommand();
        public static RoutedCommand ConnectAs = new RoutedCommand();

        /// <summary>
        /// Despite the On prefix this is a command object, not an event handler, and its behaviour
        /// comes only from the Executed handler bound to this instance.
        /// </summary>
        public static RoutedCommand OnCloseApplication = new RoutedCommand();

        /// <summary>
        /// The fields are public and not readonly. Assigning a new RoutedCommand to one after
        /// bindings were registered would leave existing CommandBindings on the old instance, while
        /// controls use whichever instance they read.
        /// </summary>
        public static RoutedCommand DatabaseProperties = new RoutedCommand();
        public static RoutedCommand DatabaseBNP = new RoutedCommand();
        public static RoutedCommand DatabaseSynchro = new RoutedCommand();
        public static RoutedCommand Options = new RoutedCommand();
        public static RoutedCommand ScheduleProperties = new RoutedCommand();
        public static RoutedCommand ScheduleOther = new RoutedCommand();
        public static RoutedCommand ScheduleSave = new RoutedCommand();
        public static RoutedCommand ScheduleUpdate = new RoutedCommand();
        public static RoutedCommand SchedulePublish = new RoutedCommand();
        public static RoutedCommand SchedulePublishAll= new RoutedCommand();
        /// <summary>
        /// These are declared exactly like the other fields, and the lower-case names have no
        /// effect on routing, which depends only on the object reference.
        /// </summary>
        public static RoutedCommand  messageU= new RoutedCommand();
        public static RoutedCommand wa = new RoutedCommand();
        

        /// <summary>
        /// When a CanExecute query finds no CommandBinding for one of these on the route, WPF
        /// reports the command as unable to execute. A button bound to it is then disabled, so an
        /// unbound command shows as a greyed-out entry rather than an error.
        /// </summary>
        public static RoutedCommand SchedulePreview = new RoutedCommand();
        public static RoutedCommand ScheduleNew = new RoutedCommand();
        public static RoutedCommand ScheduleCut = new RoutedCommand();
        public static RoutedCommand ScheduleCopy = new RoutedCommand();
        public static RoutedCommand SchedulePaste = new RoutedCommand();
        public static RoutedCommand ScheduleImport = new RoutedCommand();
        public static RoutedCommand ScheduleImportChyro = new RoutedCommand();
        public static RoutedCommand ScheduleImportZip = new RoutedCommand();
        public static RoutedCommand ScheduleExportZip = new RoutedCommand();
        /// <summary>
        /// ScheduleExportZip, ScheduleExportZip1 and ScheduleExportZip2 are three distinct
        /// instances, and a handler registered for one does not respond to the others.
        /// </summary>
        public static RoutedCommand ScheduleExportZip2 = new RoutedCommand();
        public static RoutedCommand ScheduleExportZip1 = new RoutedCommand();
        public static RoutedCommand ScheduleTransforme = new RoutedCommand();
        public static RoutedCommand ScheduleExportVideo = new RoutedCommand();
        public static RoutedCommand ScheduleExportBesat = new RoutedCommand();
        public static RoutedCommand ScheduleScreenCapture = new RoutedCommand();
        public static RoutedCommand PublishX = new RoutedCommand();

        /// <summary>
        /// ScheduleColumnsAll, ScheduleColumns1 and ScheduleColumns2 are separate commands. A
        /// shared Executed handler must compare e.Command against these fields to tell which one
        /// was invoked.
        /// </summary>
        public static RoutedCommand ScheduleColumnsAll = new RoutedCommand();
        public static RoutedCommand ScheduleColumns1 = new RoutedCommand();
        public static RoutedCommand ScheduleColumns2 = new RoutedCommand();

        /// <summary>
        /// Six numbered TimeSlot commands follow, 1 to 6, and nothing here stores an index. Code
        /// that maps them to values must check each reference, or read a CommandParameter set on
        /// the invoking control.
        /// </summary>
        public static RoutedCommand TimeSlot1 = new RoutedCommand();
        public static RoutedCommand TimeSlot2 = new RoutedCommand();
        public static RoutedCommand TimeSlot3 = new RoutedCommand();
        public static RoutedCommand TimeSlot4 = new RoutedCommand();
        public static RoutedCommand TimeSlot5 = new RoutedCommand();
        public static RoutedCommand TimeSlot6 = new RoutedCommand();
        /// <summary>
        /// choixLangue sits among the TimeSlot fields but is an unrelated instance, and its
        /// position in the list has no meaning at run time.
        /// </summary>
        public static RoutedCommand choixLangue = new RoutedCommand();

        /// <summary>
        /// Eight numbered TimeBlock commands, 1 to 8, are followed by three more that share the
        /// prefix.
        /// </summary>
        public static RoutedCommand TimeBlock1 = new RoutedCommand();
        public static RoutedCommand TimeBlock2 = new RoutedCommand();
        public static RoutedCommand TimeBlock3 = new RoutedCommand();
        public static RoutedCommand TimeBlock4 = new RoutedCommand();
        public static RoutedCommand TimeBlock5 = new RoutedCommand();
        public static RoutedCommand TimeBlock6 = new RoutedCommand();
        public static RoutedCommand TimeBlock7 = new RoutedCommand();
        public static RoutedCommand TimeBlock8 = new RoutedCommand();
        public static RoutedCommand TimeBlockChangeMode = new RoutedCommand();
        /// <summary>
        /// Each Inv variant is an independent object, and this class does not link a command to its
        /// counterpart. Any toggling between a pair has to happen in the handlers or in the UI that
        /// binds them.
        /// </summary>
        public static RoutedCommand TimeBlockChangeModeInv = new RoutedCommand();
        public static RoutedCommand TimeBlockEtendreJounee = new RoutedCommand();

        /// <summary>
        /// TimeHour1 to TimeHour24 are 24 commands numbered from 1, with no TimeHour0. Code that
        /// turns a field into a number has to allow for that, so TimeHour24 is the 24th entry, or
        /// index 23 if counted from zero.
        /// </summary>
        public static RoutedCommand TimeHour1 = new RoutedCommand();
        public static RoutedCommand TimeHour2 = new RoutedCommand();
        public static RoutedCommand TimeHour3 = new RoutedCommand();
        public static RoutedCommand TimeHour4 = new RoutedCommand();
        public static RoutedCommand TimeHour5 = new RoutedCommand();
        public static RoutedCommand TimeHour6 = new RoutedCommand();
        public static RoutedCommand TimeHour7 = new RoutedCommand();
        public static RoutedCommand TimeHour8 = new RoutedCommand();
        public static RoutedCommand TimeHour9 = new RoutedCommand();
        public static RoutedCommand TimeHour10 = new RoutedCommand();
        public static RoutedCommand TimeHour11 = new RoutedCommand();
        public static RoutedCommand TimeHour12 = new RoutedCommand();
        public static RoutedCommand TimeHour13 = new RoutedCommand();
        public static RoutedCommand TimeHour14 = new RoutedCommand();
        public static RoutedCommand TimeHour15 = new RoutedCommand();
        public static RoutedCommand TimeHour16 = new RoutedCommand();
        public static RoutedCommand TimeHour17 = new RoutedCommand();
        public static RoutedCommand TimeHour18 = new RoutedCommand();
        public static RoutedCommand TimeHour19 = new RoutedCommand();
        public static RoutedCommand TimeHour20 = new RoutedCommand();
        public static RoutedCommand TimeHour21 = new RoutedCommand();
        public static RoutedCommand TimeHour22 = new RoutedCommand();
        public static RoutedCommand TimeHour23 = new RoutedCommand();
        public static RoutedCommand TimeHour24 = new RoutedCommand();

        /// <summary>
        /// Four Show modes each have an Inv twin, giving eight commands, and the two fields after
        /// them stand alone.
        /// </summary>
        public static RoutedCommand ModeShowGrille = new RoutedCommand();
        public static RoutedCommand ModeShowGrilleInv = new RoutedCommand();
        public static RoutedCommand ModeShowTimeBlockContentFL = new RoutedCommand();
        public static RoutedCommand ModeShowTimeBlockContentFLInv = new RoutedCommand();
        public static RoutedCommand ModeShowGrid = new RoutedCommand();
        public static RoutedCommand ModeShowGridInv = new RoutedCommand();
        public static RoutedCommand ModeShowGrid1 = new RoutedCommand();
        public static RoutedCommand ModeShowGrid1Inv = new RoutedCommand();
        public static RoutedCommand doNotShowRepetition = new RoutedCommand();
        public static RoutedCommand DayColumnWidth = new RoutedCommand();

        /// <summary>
        /// TemplateC suffixes such as 5a, 17a and 17b show the digits are labels, not a contiguous
        /// range, so each command must be bound by its exact field name.
        /// </summary>
        public static RoutedCommand TemplateC1 = new RoutedCommand();
        public static RoutedCommand TemplateC2 = new RoutedCommand();
        public static RoutedCommand TemplateC3 = new RoutedCommand();
        public static RoutedCommand TemplateC4 = new RoutedCommand();
        public static RoutedCommand TemplateC5 = new RoutedCommand();
        public static RoutedCommand TemplateC5a = new RoutedCommand();
        public static RoutedCommand TemplateC6 = new RoutedCommand();
        public static RoutedCommand TemplateC7 = new RoutedCommand();
        public static RoutedCommand TemplateC8 = new RoutedCommand();
        public static RoutedCommand TemplateC9 = new RoutedCommand();
        public static RoutedCommand TemplateC10 = new RoutedCommand();
        public static RoutedCommand TemplateC11 = new RoutedCommand();
        public static RoutedCommand TemplateC12 = new RoutedCommand();
        public static RoutedCommand TemplateC14 = new RoutedCommand();
        public static RoutedCommand TemplateC15 = new RoutedCommand();
        public static RoutedCommand TemplateC17 = new RoutedCommand();
        public static RoutedCommand TemplateC17a = new RoutedCommand();
        public static RoutedCommand TemplateC17b = new RoutedCommand();
        public static RoutedCommand TemplateC18 = new RoutedCommand();

        /// <summary>
        /// WindowC17 is declared between WindowC8 and WindowC9. Field order has no effect at run
        /// time, because each initializer only builds an independent object.
        /// </summary>
        public static RoutedCommand WindowC1 = new RoutedCommand();
        public static RoutedCommand WindowC2 = new RoutedCommand();
        public static RoutedCommand WindowC3 = new RoutedCommand();
        public static RoutedCommand WindowC4 = new RoutedCommand();
        public static RoutedCommand WindowC5 = new RoutedCommand();
        public static RoutedCommand WindowC6 = new RoutedCommand();
        public static RoutedCommand WindowC7 = new RoutedCommand();
        public static RoutedCommand WindowC8 = new RoutedCommand();
        public static RoutedCommand WindowC17 = new RoutedCommand();
        public static RoutedCommand WindowC9 = new RoutedCommand();
        public static RoutedCommand WindowC10 = new RoutedCommand();
        public static RoutedCommand WindowC11 = new RoutedCommand();
        public static RoutedCommand WindowC12 = new RoutedCommand();
        public static RoutedCommand WindowC14 = new RoutedCommand();
        public static RoutedCommand WindowC15 = new RoutedCommand();
        public static RoutedCommand WindowC16 = new RoutedCommand();
        public static RoutedCommand WindowC18 = new RoutedCommand();
        public static RoutedCommand WindowC19 = new RoutedCommand();
        public static RoutedCommand WindowC20 = new RoutedCommand();
        public static RoutedCommand WindowC21 = new RoutedCommand();
        /// <summary>
        /// WindowC21u and the a and b entries are distinct commands, not aliases of WindowC21 or
        /// WindowC23.
        /// </summary>
        public static RoutedCommand WindowC21u = new RoutedCommand();
        public static RoutedCommand WindowC22 = new RoutedCommand();
        public static RoutedCommand WindowC23 = new RoutedCommand();
        public static RoutedCommand WindowC23a = new RoutedCommand();
        public static RoutedCommand WindowC23b = new RoutedCommand();
        public static RoutedCommand WindowC24 = new RoutedCommand();
        public static RoutedCommand WindowC25 = new RoutedCommand();
        public static RoutedCommand WindowC26 = new RoutedCommand();

        /// <summary>
        /// The EVW group mixes single-digit, lettered and two-digit names such as EVW44 and EVW55
        /// to EVW58. Beyond the shared prefix, the fields have no link to one another.
        /// </summary>
        public static RoutedCommand EVW1 = new RoutedCommand();
        public static RoutedCommand EVW2 = new RoutedCommand();
        public static RoutedCommand EVW3 = new RoutedCommand();
        public static RoutedCommand EVW3a = new RoutedCommand();
        public static RoutedCommand EVW3b = new RoutedCommand();
        public static RoutedCommand EVW4 = new RoutedCommand();
        public static RoutedCommand EVW44 = new RoutedCommand();
        public static RoutedCommand EVW5 = new RoutedCommand();
        public static RoutedCommand EVW55 = new RoutedCommand();
        public static RoutedCommand EVW56 = new RoutedCommand();
        public static RoutedCommand EVW57 = new RoutedCommand();
        public static RoutedCommand EVW58 = new RoutedCommand();
        public static RoutedCommand EVW6 = new RoutedCommand();

        /// <summary>
        /// WindowBDD1 to WindowBDD11 are eleven separate commands, and XAML must name each one in
        /// full through x:Static.
        /// </summary>
        public static RoutedCommand WindowBDD1 = new RoutedCommand();
        public static RoutedCommand WindowBDD2 = new RoutedCommand();
        public static RoutedCommand WindowBDD3 = new RoutedCommand();
        public static RoutedCommand WindowBDD4 = new RoutedCommand();
        public static RoutedCommand WindowBDD5 = new RoutedCommand();
        public static RoutedCommand WindowBDD6 = new RoutedCommand();
        public static RoutedCommand WindowBDD7 = new RoutedCommand();
        public static RoutedCommand WindowBDD8 = new RoutedCommand();
        public static RoutedCommand WindowBDD9 = new RoutedCommand();
        public static RoutedCommand WindowBDD10 = new RoutedCommand();
        public static RoutedCommand WindowBDD11 = new RoutedCommand();

        /// <summary>
        /// There are five WindowScheduleGroup commands here, 1 to 5. WindowScheduleGroup6 is
        /// declared in the ScreensCommands region below, so a search for this group should cover
        /// both regions.
        /// </summary>
        public static RoutedCommand WindowScheduleGroup1 = new RoutedCommand();
        public static RoutedCommand WindowScheduleGroup2 = new RoutedCommand();
        public static RoutedCommand WindowScheduleGroup3 = new RoutedCommand();
        public static RoutedCommand WindowScheduleGroup4 = new RoutedCommand();
        public static RoutedCommand WindowScheduleGroup5 = new RoutedCommand();

        /// <summary>
        /// RoutedCommand.CanExecuteChanged forwards to CommandManager.RequerySuggested. Controls
        /// bound to these commands refresh their enabled state when WPF requeries all commands, not
        /// when a single one changes, and CommandManager.InvalidateRequerySuggested forces that
        /// requery.
        /// </summary>
        public static RoutedCommand WindowDashboard1 = new RoutedCommand();
        public static RoutedCommand WindowDashboard2 = new RoutedCommand();
        public static RoutedCommand WindowDashboard3 = new RoutedCommand();
        public static RoutedCommand WindowDashboard4 = new RoutedCommand();
        public static RoutedCommand WindowDashboard5 = new RoutedCommand();
        public static RoutedCommand WindowDashboard6 = new RoutedCommand();
        public static RoutedCommand WindowDashboard7 = new RoutedCommand();
        public static RoutedCommand WindowDashboard8 = new RoutedCommand();
        public static RoutedCommand WindowDashboard9 = new RoutedCommand();

        /// <summary>
        /// These are numbered 2, 3, 5, 8 and 9, and WindowWayFinding1 is declared in the
        /// ScreensCommands region, so the suffixes are labels rather than positions.
        /// </summary>
        public static RoutedCommand WindowWayFinding2 = new RoutedCommand();
        public static RoutedCommand WindowWayFinding3 = new RoutedCommand();
        public static RoutedCommand WindowWayFinding5 = new RoutedCommand();
        public static RoutedCommand WindowWayFinding8 = new RoutedCommand();
        public static RoutedCommand WindowWayFinding9 = new RoutedCommand();

        /// <summary>
        /// The Question set runs from 2 to 7, with M2 to M6 variants of 3 and a and b variants of
        /// 4, twelve fields in all.
        /// </summary>
        public static RoutedCommand WindowQuestion2 = new RoutedCommand();
        public static RoutedCommand WindowQuestion3 = new RoutedCommand();
        public static RoutedCommand WindowQuestion3M2 = new RoutedCommand();
        public static RoutedCommand WindowQuestion3M3 = new RoutedCommand();
        public static RoutedCommand WindowQuestion3M4 = new RoutedCommand();
        public static RoutedCommand WindowQuestion3M5 = new RoutedCommand();
        public static RoutedCommand WindowQuestion3M6 = new RoutedCommand();
        public static RoutedCommand WindowQuestion4a = new RoutedCommand();
        public static RoutedCommand WindowQuestion4b = new RoutedCommand();
        public static RoutedCommand WindowQuestion5 = new RoutedCommand();
        public static RoutedCommand WindowQuestion6 = new RoutedCommand();
        public static RoutedCommand WindowQuestion7 = new RoutedCommand();

        /// <summary>
        /// Calling RoutedCommand.Execute on one of these with a null target routes from the element
        /// that has keyboard focus. Which handler runs therefore depends on where focus is at that
        /// moment.
        /// </summary>
        public static RoutedCommand WindowCinema2 = new RoutedCommand();
        public static RoutedCommand WindowCinema3 = new RoutedCommand();
        public static RoutedCommand WindowCinema4 = new RoutedCommand();

        /// <summary>
        /// The Windows-prefixed entries from here on are grouped only by naming, and
        /// Windows_Parameters1 to 4 plus 2a are five separate commands.
        /// </summary>
        public static RoutedCommand WindowsScheduler = new RoutedCommand();
        public static RoutedCommand WindowsDesigner = new RoutedCommand();
        public static RoutedCommand WindowsDatabase = new RoutedCommand();
        public static RoutedCommand WindowsDashboard = new RoutedCommand();
        public static RoutedCommand WindowsPreview = new RoutedCommand();
        public static RoutedCommand WindowsPlayerPCControl = new RoutedCommand();
        public static RoutedCommand WindowsEveryWhereManager = new RoutedCommand();
        public static RoutedCommand WindowsEveryWhereManager1 = new RoutedCommand();
        public static RoutedCommand WindowsIPTVManager = new RoutedCommand();
        public static RoutedCommand WindowsCalendarEditor = new RoutedCommand();
        public static RoutedCommand Windows_Parameters1 = new RoutedCommand();
        public static RoutedCommand Windows_Parameters2 = new RoutedCommand();
        public static RoutedCommand Windows_Parameters2a = new RoutedCommand();
        public static RoutedCommand Windows_Parameters3 = new RoutedCommand();
        public static RoutedCommand Windows_Parameters4 = new RoutedCommand();
      
        #endregion

        #region ScreensCommands
        /// <summary>The ribbon entries of the screens nothing else opens (their handlers: Window1.Screens.cs).</summary>
        public static RoutedCommand WindowWayFinding1 = new RoutedCommand();
        /// <summary>
        /// These use the same construction as above, and the region split does not change how the
        /// commands are found or routed.
        /// </summary>
        public static RoutedCommand WindowRedmine = new RoutedCommand();
        /// <summary>
        /// SchedulePublished is distinct from SchedulePublish and SchedulePublishAll in the first
        /// region, so a handler bound to one does not cover the others.
        /// </summary>
        public static RoutedCommand SchedulePublished = new RoutedCommand();
        public static RoutedCommand WindowCybenex = new RoutedCommand();
        public static RoutedCommand WindowScheduleGroup6 = new RoutedCommand();
        /// <summary>
        /// TemplateC19 to TemplateC21 continue the TemplateC series from the first region.
        /// </summary>
        public static RoutedCommand TemplateC19 = new RoutedCommand();
        public static RoutedCommand TemplateC20 = new RoutedCommand();
        public static RoutedCommand TemplateC21 = new RoutedCommand();
        /// <summary>
        /// EVWTasks, EVWMediasInfo and EVWMediaOverlay extend the EVW group declared earlier, using
        /// words instead of numbers.
        /// </summary>
        public static RoutedCommand EVWTasks = new RoutedCommand();
        public static RoutedCommand EVWMediasInfo = new RoutedCommand();
        public static RoutedCommand EVWMediaOverlay = new RoutedCommand();
        public static RoutedCommand BookingCacheServer = new RoutedCommand();
        #endregion

        #region ServerListCommand
        /// <summary>
        /// This is the only field in its region, a RoutedCommand like the rest, and it needs its
        /// own CommandBinding to do anything.
        /// </summary>
        public static RoutedCommand ServerListCommand1 = new RoutedCommand();
        #endregion
    }
}
