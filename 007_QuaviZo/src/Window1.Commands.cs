/*
 * Connects the main ribbon window's routed commands to their handlers by adding one WPF
 * CommandBinding per command to the window's CommandBindings collection. Each binding pairs a
 * command from MyCommands with an Executed handler and, for most, a CanExecute handler. When a
 * ribbon button raises its command, WPF routes it up the element tree to this window, asks the
 * CanExecute handler whether the button should be enabled, and calls the Executed handler on a
 * click. Registration runs none of the handlers. Several enable checks are shared by many
 * commands, so changing one of them changes the enabled state of every command bound to it.
 */
namespace QuaviZo
{
    using System.Management.Automation;
    using System.Windows.Input;
    using System.Xml.Serialization;
    using DevExpress.Xpf.Editors;
    using DevExpress.Xpf.Ribbon;

    /// <summary>
    /// <para>Summary description for Window1.</para>
    /// </summary>
    public partial class Window1 : DXRibbonWindow
    {
        #region Ribbon Command Handling
        /// <summary>
        /// The method only appends to CommandBindings and never clears or checks it, so each call
        /// adds another full set of entries. It must run before the user can reach the ribbon.
        /// Until then a routed command finds no binding on this window, WPF reports it as not
        /// executable, and the buttons stay disabled. Bindings are matched by command identity when
        /// the command reaches the window. The order of the Add calls matters only when the same
        /// command is bound more than once.
        /// </summary>
        public void InitializeRibbonCommands()
        {
            // Edit Commands
            CommandBindings.Add(new CommandBinding(MyCommands.Cut,                  Cut_Executed,    Copy_Enabled));
            // Copy shares its enable check with Cut above and Delete below, so all three become
            // available or unavailable together. Paste has its own check, Paste_Enabled, so
            // pasting can be allowed while the selection-based commands are off, or the other way
            // round.
            CommandBindings.Add(new CommandBinding(MyCommands.Copy,                 Copy_Executed,   Copy_Enabled));
            CommandBindings.Add(new CommandBinding(MyCommands.Paste,                Paste_Executed,  Paste_Enabled));
            // Delete has no delete-specific enable check. It follows whatever condition
            // Copy_Enabled tests, so any change to that method also changes when Delete can be
            // used.
            CommandBindings.Add(new CommandBinding(MyCommands.Delete,               Delete_Executed, Copy_Enabled));
            // Undo and Redo each get their own enable check, separate from each other and from the
            // clipboard checks. Either one can be disabled on its own without affecting the other
            // commands in this group.
            CommandBindings.Add(new CommandBinding(MyCommands.Undo,                 RibbonCommand_Undo_Executed,   RibbonCommand_Undo_Enabled));
            CommandBindings.Add(new CommandBinding(MyCommands.Redo,                 RibbonCommand_Redo_Executed,   RibbonCommand_Redo_Enabled));

            // Database Commands
            CommandBindings.Add(new CommandBinding(MyCommands.ConnectDisconnect,    ConnectDisconnect_Executed));
            // ConnectDisconnect above and the bindings from here through Options are added without
            // a CanExecute handler. In WPF, a binding that has only an Executed handler answers
            // the enable query with true, so these buttons are enabled whenever their command
            // reaches this window.
            CommandBindings.Add(new CommandBinding(MyCommands.ConnectAs,            ConnectAs_Executed));
            // The close-application command is bound like any other ribbon command. Its handler
            // therefore runs only when the routed command is raised and reaches this window, not
            // when the window closes by some other means.
            CommandBindings.Add(new CommandBinding(MyCommands.OnCloseApplication,   OnCloseApplication));
            CommandBindings.Add(new CommandBinding(MyCommands.DatabaseProperties,   DatabaseProperties_Executed));
            CommandBindings.Add(new CommandBinding(MyCommands.DatabaseBNP,          DatabaseBNP_Executed));
            // DatabaseProperties, DatabaseBNP and DatabaseSynchro each have their own Executed
            // handler and no enable check, so none of them can be greyed out through command
            // routing.
            CommandBindings.Add(new CommandBinding(MyCommands.DatabaseSynchro,      DatabaseSynchro_Executed));
            // Tools Commands
            CommandBindings.Add(new CommandBinding(MyCommands.Options,              Options_Executed));

            // Schedule Commands
            CommandBindings.Add(new CommandBinding(MyCommands.ScheduleProperties,   ScheduleProperties_Executed, ScheduleSave_Enabled));
            // ScheduleOther is the only command in this run with its own enable check.
            // ScheduleProperties above, and Save, Update, Publish, PublishAll, messageU, wa and
            // Preview below, all share ScheduleSave_Enabled. The view commands near the end of the
            // method use that same method, so editing it moves all of those buttons together.
            CommandBindings.Add(new CommandBinding(MyCommands.ScheduleOther,        ScheduleOther_Executed, ScheduleOther_Enabled));
            CommandBindings.Add(new CommandBinding(MyCommands.ScheduleSave,         ScheduleSave_Executed, ScheduleSave_Enabled));
            CommandBindings.Add(new CommandBinding(MyCommands.ScheduleUpdate,       ScheduleUpdate_Executed, ScheduleSave_Enabled));
            CommandBindings.Add(new CommandBinding(MyCommands.SchedulePublish,      SchedulePublish_Executed, ScheduleSave_Enabled));
            CommandBindings.Add(new CommandBinding(MyCommands.SchedulePublishAll,   SchedulePublishAll_Executed, ScheduleSave_Enabled));
            // messageU and wa follow the same ScheduleSave_Enabled rule as saving and publishing.
            // Whenever saving the schedule is allowed, these two are allowed as well.
            CommandBindings.Add(new CommandBinding(MyCommands.messageU,             messageU_Executed, ScheduleSave_Enabled));
            CommandBindings.Add(new CommandBinding(MyCommands.wa,                   wa_Executed, ScheduleSave_Enabled));
            CommandBindings.Add(new CommandBinding(MyCommands.SchedulePreview,      SchedulePreview_Executed, ScheduleSave_Enabled));
            // ScheduleNew is gated by ScheduleCopy_Enabled, the same check as ScheduleCopy two
            // lines down. Creating a new schedule is therefore available exactly when copying is.
            CommandBindings.Add(new CommandBinding(MyCommands.ScheduleNew,          ScheduleNew_Executed, ScheduleCopy_Enabled));
            // The ScheduleCut command is bound to the delete handler and the delete enable check.
            // Cutting from the schedule ribbon does whatever ScheduleDelete_Executed does, and it
            // is enabled under the same condition.
            CommandBindings.Add(new CommandBinding(MyCommands.ScheduleCut,          ScheduleDelete_Executed, ScheduleDelete_Enabled));
            CommandBindings.Add(new CommandBinding(MyCommands.ScheduleCopy,         ScheduleCopy_Executed, ScheduleCopy_Enabled));
            // SchedulePaste has its own enable check instead of reusing the copy or delete checks.
            // Paste availability can differ from theirs, for example when nothing is selected but
            // something can still be pasted.
            CommandBindings.Add(new CommandBinding(MyCommands.SchedulePaste,        SchedulePaste_Executed, SchedulePaste_Enabled));
            // From here on, almost every binding uses the single RibbonCommand_CanExecute method.
            // That one method decides whether the import, export, column, time-scale,
            // display-mode, template, window, dashboard and help buttons are enabled, so a
            // condition added to it reaches all of them at once.
            CommandBindings.Add(new CommandBinding(MyCommands.ScheduleImport,       RibbonCommand_Schedule_Import, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.ScheduleImportChyro,  RibbonCommand_Schedule_ImportChyro, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.ScheduleImportZip,    RibbonCommand_Schedule_ImportZip, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.ScheduleExportZip,    RibbonCommand_Schedule_ExportZip, RibbonCommand_CanExecute));
            // The zip exports are three separate commands, ExportZip, ExportZip1 and ExportZip2,
            // each with its own handler. ScheduleTransforme is listed between the second and
            // third. Its position in the list has no effect on routing.
            CommandBindings.Add(new CommandBinding(MyCommands.ScheduleExportZip1,   RibbonCommand_Schedule_ExportZip1, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.ScheduleTransforme,   RibbonCommand_ScheduleTransforme, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.ScheduleExportZip2,   RibbonCommand_Schedule_ExportZip2, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.ScheduleExportBesat, RibbonCommand_Schedule_ExportBesat, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.ScheduleExportVideo, RibbonCommand_Schedule_ExportVideo, RibbonCommand_CanExecute));
            // ScreenCapture and PublishX use the shared enable check like the import and export
            // commands around them. Only their Executed handlers distinguish them from the
            // neighbouring bindings.
            CommandBindings.Add(new CommandBinding(MyCommands.ScheduleScreenCapture, RibbonCommand_Schedule_ScreenCapture, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.PublishX, RibbonCommand_PublishX, RibbonCommand_CanExecute));
            // ScheduleColumnsAll runs RibbonCommand_Schedule_Columns, whose name has no suffix.
            // Columns1 and Columns2 run the handlers with the matching numeric suffix, so three
            // column commands reach three different methods.
            CommandBindings.Add(new CommandBinding(MyCommands.ScheduleColumnsAll,   RibbonCommand_Schedule_Columns, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.ScheduleColumns1,     RibbonCommand_Schedule_Columns1, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.ScheduleColumns2,     RibbonCommand_Schedule_Columns2, RibbonCommand_CanExecute));

            // Windows Commands
            CommandBindings.Add(new CommandBinding(MyCommands.TimeSlot1,                RibbonCommand_Windows_TimeSlot1, RibbonCommand_CanExecute));
            // Each TimeSlot command from 1 to 6 has its own handler with the same number. Adding a
            // slot needs a new command in MyCommands, a matching handler and another line in this
            // run.
            CommandBindings.Add(new CommandBinding(MyCommands.TimeSlot2,                RibbonCommand_Windows_TimeSlot2, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeSlot3,                RibbonCommand_Windows_TimeSlot3, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeSlot4,                RibbonCommand_Windows_TimeSlot4, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeSlot5,                RibbonCommand_Windows_TimeSlot5, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeSlot6,                RibbonCommand_Windows_TimeSlot6, RibbonCommand_CanExecute));
            // choixLangue sits among the time-slot bindings but runs its own handler. Its place in
            // this run has no effect on how it is routed or enabled.
            CommandBindings.Add(new CommandBinding(MyCommands.choixLangue,              RibbonCommand_Windows_choixLangue, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeBlock1,               RibbonCommand_Windows_TimeBlock1, RibbonCommand_CanExecute));
            // From here the command numbers and handler names differ. TimeBlock2 runs the
            // TimeBlock3 handler, TimeBlock3 runs TimeBlockParameters, TimeBlock4 runs the
            // TimeBlock2 handler and TimeBlock5 runs the TimeBlock4 handler. TimeBlock1 and 6 to 8
            // match their numbers. When tracing which button does what, follow this mapping and
            // not the names.
            CommandBindings.Add(new CommandBinding(MyCommands.TimeBlock2,               RibbonCommand_Windows_TimeBlock3, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeBlock3,               RibbonCommand_Windows_TimeBlockParameters, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeBlock4,               RibbonCommand_Windows_TimeBlock2, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeBlock5,               RibbonCommand_Windows_TimeBlock4, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeBlock6,               RibbonCommand_Windows_TimeBlock6, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeBlock7,               RibbonCommand_Windows_TimeBlock7, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeBlock8,               RibbonCommand_Windows_TimeBlock8, RibbonCommand_CanExecute));
            // ChangeMode and ChangeModeInv are bound to two distinct handlers. This differs from
            // the ModeShow pairs further down, where a command and its Inv partner share a single
            // handler.
            CommandBindings.Add(new CommandBinding(MyCommands.TimeBlockChangeMode,      RibbonCommand_Windows_TimeBlockChangeMode, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeBlockChangeModeInv,   RibbonCommand_Windows_TimeBlockChangeModeInv, RibbonCommand_CanExecute));
            // The day-extension command gets its own handler and the shared enable check. It ends
            // the TimeBlock run before the per-hour bindings.
            CommandBindings.Add(new CommandBinding(MyCommands.TimeBlockEtendreJounee,   RibbonCommand_Windows_TimeBlockEtendreJounee, RibbonCommand_CanExecute));
            
            // Twenty-four per-hour commands follow, one binding each. Each command's number
            // matches its handler's suffix, for example TimeHour13 to
            // RibbonCommand_Windows_TimeHour13. All of them use the shared enable check, so they
            // cannot be enabled hour by hour through command routing.
            CommandBindings.Add(new CommandBinding(MyCommands.TimeHour1,                RibbonCommand_Windows_TimeHour1, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeHour2,                RibbonCommand_Windows_TimeHour2, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeHour3,                RibbonCommand_Windows_TimeHour3, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeHour4,                RibbonCommand_Windows_TimeHour4, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeHour5,                RibbonCommand_Windows_TimeHour5, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeHour6,                RibbonCommand_Windows_TimeHour6, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeHour7,                RibbonCommand_Windows_TimeHour7, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeHour8,                RibbonCommand_Windows_TimeHour8, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeHour9,                RibbonCommand_Windows_TimeHour9, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeHour10,               RibbonCommand_Windows_TimeHour10, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeHour11,               RibbonCommand_Windows_TimeHour11, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeHour12,               RibbonCommand_Windows_TimeHour12, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeHour13,               RibbonCommand_Windows_TimeHour13, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeHour14,               RibbonCommand_Windows_TimeHour14, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeHour15,               RibbonCommand_Windows_TimeHour15, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeHour16,               RibbonCommand_Windows_TimeHour16, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeHour17,               RibbonCommand_Windows_TimeHour17, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeHour18,               RibbonCommand_Windows_TimeHour18, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeHour19,               RibbonCommand_Windows_TimeHour19, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeHour20,               RibbonCommand_Windows_TimeHour20, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeHour21,               RibbonCommand_Windows_TimeHour21, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeHour22,               RibbonCommand_Windows_TimeHour22, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TimeHour23,               RibbonCommand_Windows_TimeHour23, RibbonCommand_CanExecute));
            // TimeHour24 closes the hourly run. A further hour value would need its own command,
            // handler and binding, because nothing here maps hours by arithmetic.
            CommandBindings.Add(new CommandBinding(MyCommands.TimeHour24,               RibbonCommand_Windows_TimeHour24, RibbonCommand_CanExecute));
            
            // ModeShowGrille and ModeShowGrilleInv on the next line both run
            // RibbonCommand_Windows_ModeShowGrille. Any difference in behaviour between the two
            // buttons can only come from what that handler reads from its arguments, such as the
            // command in the event args.
            CommandBindings.Add(new CommandBinding(MyCommands.ModeShowGrille,           RibbonCommand_Windows_ModeShowGrille, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.ModeShowGrilleInv,        RibbonCommand_Windows_ModeShowGrille, RibbonCommand_CanExecute));
            // The FL content mode and its Inv partner also share one handler. The same rule
            // applies: one method serves both commands and must tell them apart itself if they are
            // to act differently.
            CommandBindings.Add(new CommandBinding(MyCommands.ModeShowTimeBlockContentFL, RibbonCommand_Windows_ModeShowTimeBlockContentFL, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.ModeShowTimeBlockContentFLInv, RibbonCommand_Windows_ModeShowTimeBlockContentFL, RibbonCommand_CanExecute));
            // ModeShowGrid and ModeShowGridInv share a handler, as do ModeShowGrid1 and
            // ModeShowGrid1Inv two lines below. That makes four pairs in this run that each have a
            // single method behind both buttons.
            CommandBindings.Add(new CommandBinding(MyCommands.ModeShowGrid,             RibbonCommand_Windows_ModeShowGrid, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.ModeShowGridInv,          RibbonCommand_Windows_ModeShowGrid, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.ModeShowGrid1,            RibbonCommand_Windows_ModeShowGrid1, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.ModeShowGrid1Inv,         RibbonCommand_Windows_ModeShowGrid1, RibbonCommand_CanExecute));
            // doNotShowRepetition and DayColumnWidth each run their own handler with the shared
            // enable check. They are the last display-setting bindings before the template and
            // media commands.
            CommandBindings.Add(new CommandBinding(MyCommands.doNotShowRepetition,      RibbonCommand_Windows_doNotShowRepetition, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.DayColumnWidth,           RibbonCommand_Windows_DayColumnWidth, RibbonCommand_CanExecute));
            
            // Template.Media Commands 
            CommandBindings.Add(new CommandBinding(MyCommands.TemplateC1,               RibbonCommand_Template1, RibbonCommand_CanExecute));
            // The TemplateC numbers do not describe the actions. C1 runs RibbonCommand_Template1,
            // C2 runs MediaUpdate, C3 runs MediaAdd, C5 runs MediaImportAll, C5a runs MediaEncrypt
            // and C6 runs MediaImportPictures. Look up the command here to find the method that
            // actually runs.
            CommandBindings.Add(new CommandBinding(MyCommands.TemplateC2,               RibbonCommand_MediaUpdate, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TemplateC3,               RibbonCommand_MediaAdd, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TemplateC5,               RibbonCommand_MediaImportAll, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TemplateC5a, RibbonCommand_MediaEncrypt, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TemplateC6,               RibbonCommand_MediaImportPictures, RibbonCommand_CanExecute));
            // C7 to C14 drive page editing: save, save as, delete, parameters, undo, redo and
            // preview. The page undo and redo are separate commands from the Undo and Redo at the
            // top of the method. They are gated by the shared check, not by the undo-specific
            // enable methods.
            CommandBindings.Add(new CommandBinding(MyCommands.TemplateC7,               RibbonCommand_PagesSave, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TemplateC8,               RibbonCommand_PagesSaveAs, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TemplateC9,               RibbonCommand_PagesDelete, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TemplateC10,              RibbonCommand_PagesParameters, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TemplateC11,              RibbonCommand_PagesUndo, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TemplateC12,              RibbonCommand_PagesRedo, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TemplateC14,              RibbonCommand_PagesPreview, RibbonCommand_CanExecute));
            // C15, C17, C17b and C18 each run a different MediaAdd variant. C17b is a lettered
            // command between C17 and C18, and its handler is chosen by this line alone, not by
            // its letter.
            CommandBindings.Add(new CommandBinding(MyCommands.TemplateC15,              RibbonCommand_MediaAddURL, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TemplateC17,              RibbonCommand_MediaAddFacebook, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TemplateC17b,             RibbonCommand_MediaAddCinema, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TemplateC18,              RibbonCommand_MediaAddTwitter, RibbonCommand_CanExecute));
            
            // Window Commands 
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC1,                 RibbonCommand_Windows_Column, RibbonCommand_CanExecute));
            // WindowC numbers map to handlers only through these lines. For example, C2 saves the
            // layout and C3 opens ID parameters. WindowC16 is listed between C3 and C4, and C26
            // between C8 and C9. That ordering does not change routing.
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC2,                 RibbonCommand_Windows_SaveLayout, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC3,                 RibbonCommand_ID_Parameters, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC16,                RibbonCommand_Windows_CategoryEdit, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC4,                 RibbonCommand_Windows_ListesEdit, RibbonCommand_CanExecute));
            // canFloat, Loop, timeBlock and userActive each have a dedicated handler. They all use
            // the same enable check as the other window commands, so their availability cannot
            // differ from one another through routing.
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC6,                 RibbonCommand_Windows_canFloat, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC7,                 RibbonCommand_Windows_Loop, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC8,                 RibbonCommand_Windows_timeBlock, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC26,                RibbonCommand_Windows_userActive, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC9,                 RibbonCommand_Windows_scheduler, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC10,                RibbonCommand_Windows_groups, RibbonCommand_CanExecute));
            // The parameters, FullInfo, search and RensManagement window commands continue the
            // WindowC mapping. Each one runs the handler named on its line.
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC11,                RibbonCommand_Windows_parameters, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC12,                RibbonCommand_Windows_FullInfo, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC14,                RibbonCommand_Windows_search, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC15,                RibbonCommand_Windows_RensManagement, RibbonCommand_CanExecute));
            // The log-files editor and encoding-task commands are the last WindowC entries with
            // the RibbonCommand_Windows_ prefix. From C19 the handlers use the everyWhere prefix
            // instead.
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC17,                RibbonCommand_Windows_logFilesEditor, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC18,                RibbonCommand_Windows_EncodingTask, RibbonCommand_CanExecute));
            // WindowC19 to C25 run the everyWhere handlers: window, connect, params, restore,
            // view, find, save, player deletion and management. C21u, C23a and C23b are lettered
            // commands, each with its own handler, listed next to the numbered ones they resemble.
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC19,                RibbonCommand_everyWhereWindow, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC20,                RibbonCommand_everyWhereConnect, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC21,                RibbonCommand_everyWhereParams, RibbonCommand_CanExecute));
            // WindowC21u runs RibbonCommand_everyWhereParamsu, not the C21 params handler. The two
            // parameter commands therefore stay independent even though their names differ only by
            // the suffix.
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC21u,                RibbonCommand_everyWhereParamsu, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC22,                RibbonCommand_everyWhereRestore, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC23a,               RibbonCommand_everyWhereView, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC23b,               RibbonCommand_everyWhereFind, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC23,                RibbonCommand_everyWhereSave, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC24,                RibbonCommand_everyWhereDeletePCPlayer, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowC25,                RibbonCommand_everyWhereGererEveryWhere, RibbonCommand_CanExecute));
            // In the EVW run, each command's suffix matches its handler's suffix exactly,
            // including the lettered 3a and 3b and the two-digit 44 and 55 to 58. A new EVW button
            // follows the same pattern.
            CommandBindings.Add(new CommandBinding(MyCommands.EVW1,                     RibbonCommand_EVW1, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.EVW2,                     RibbonCommand_EVW2, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.EVW3,                     RibbonCommand_EVW3, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.EVW3a,                    RibbonCommand_EVW3a, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.EVW3b,                    RibbonCommand_EVW3b, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.EVW4,                     RibbonCommand_EVW4, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.EVW44,                    RibbonCommand_EVW44, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.EVW5,                     RibbonCommand_EVW5, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.EVW55,                     RibbonCommand_EVW55, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.EVW56,                     RibbonCommand_EVW56, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.EVW57,                     RibbonCommand_EVW57, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.EVW58,                    RibbonCommand_EVW58, RibbonCommand_CanExecute));
            // EVW6 ends the EVW run. Further EVW-named commands, such as the tasks, media-info and
            // overlay ones, are bound lower down.
            CommandBindings.Add(new CommandBinding(MyCommands.EVW6,                     RibbonCommand_EVW6, RibbonCommand_CanExecute));

            // Window Commands
            CommandBindings.Add(new CommandBinding(MyCommands.WindowScheduleGroup1,              RibbonCommand_WindowScheduleGroup1, RibbonCommand_CanExecute));
            // ScheduleGroup1 to 5 are bound here. ScheduleGroup6 is bound further down, after the
            // comment there, with the same shared enable check. Placing it apart does not change
            // its behaviour.
            CommandBindings.Add(new CommandBinding(MyCommands.WindowScheduleGroup2,              RibbonCommand_WindowScheduleGroup2, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowScheduleGroup3,              RibbonCommand_WindowScheduleGroup3, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowScheduleGroup4,              RibbonCommand_WindowScheduleGroup4, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowScheduleGroup5,              RibbonCommand_WindowScheduleGroup5, RibbonCommand_CanExecute));
            // Eleven numbered BDD commands follow, each running the handler with its own number.
            // All are enabled or disabled together by RibbonCommand_CanExecute.
            CommandBindings.Add(new CommandBinding(MyCommands.WindowBDD1,           RibbonCommand_WindowBDD1,                           RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowBDD2,           RibbonCommand_WindowBDD2,                           RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowBDD3,           RibbonCommand_WindowBDD3,                           RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowBDD4,           RibbonCommand_WindowBDD4,                           RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowBDD5,           RibbonCommand_WindowBDD5,                           RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowBDD6,           RibbonCommand_WindowBDD6,                           RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowBDD7,           RibbonCommand_WindowBDD7,                           RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowBDD8,           RibbonCommand_WindowBDD8,                           RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowBDD9,           RibbonCommand_WindowBDD9,                           RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowBDD10,          RibbonCommand_WindowBDD10,                          RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowBDD11,          RibbonCommand_WindowBDD11,                          RibbonCommand_CanExecute));
            // Nine dashboard commands follow, numbered 1 to 9, with one handler per command and
            // matching suffixes, under the shared enable check.
            CommandBindings.Add(new CommandBinding(MyCommands.WindowDashboard1,     RibbonCommand_WindowDashboard1,                     RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowDashboard2,     RibbonCommand_WindowDashboard2,                     RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowDashboard3,     RibbonCommand_WindowDashboard3,                     RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowDashboard4,     RibbonCommand_WindowDashboard4,                     RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowDashboard5,     RibbonCommand_WindowDashboard5,                     RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowDashboard6,     RibbonCommand_WindowDashboard6,                     RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowDashboard7,     RibbonCommand_WindowDashboard7,                     RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowDashboard8,     RibbonCommand_WindowDashboard8,                     RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowDashboard9,     RibbonCommand_WindowDashboard9,                     RibbonCommand_CanExecute));
            // WayFinding 2, 3, 5, 8 and 9 are bound in this run. WayFinding1 is bound just below
            // the comment that follows, alongside the other entries grouped there.
            CommandBindings.Add(new CommandBinding(MyCommands.WindowWayFinding2,    RibbonCommand_WindowWayFinding2,                    RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowWayFinding3,    RibbonCommand_WindowWayFinding3,                    RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowWayFinding5,    RibbonCommand_WindowWayFinding5,                    RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowWayFinding8,    RibbonCommand_WindowWayFinding8,                    RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowWayFinding9,    RibbonCommand_WindowWayFinding9,                    RibbonCommand_CanExecute));
            // The screens nothing else opens (Window1.Screens.cs)
            CommandBindings.Add(new CommandBinding(MyCommands.WindowWayFinding1,    RibbonCommand_WindowWayFinding1,                    RibbonCommand_CanExecute));
            // These bindings are built exactly like the earlier ones: a command, a matching
            // handler and the shared enable check. Grouping them under that comment has no effect
            // on how WPF routes or enables them.
            CommandBindings.Add(new CommandBinding(MyCommands.WindowRedmine,        RibbonCommand_WindowRedmine,                        RibbonCommand_CanExecute));
            // SchedulePublished is bound with the general enable check, unlike SchedulePublish and
            // SchedulePublishAll near the top, which use ScheduleSave_Enabled. The two
            // publish-related buttons can therefore be enabled under different conditions.
            CommandBindings.Add(new CommandBinding(MyCommands.SchedulePublished,    RibbonCommand_SchedulePublished,                    RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowCybenex,        RibbonCommand_WindowCybenex,                        RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowScheduleGroup6, RibbonCommand_WindowScheduleGroup6,                 RibbonCommand_CanExecute));
            // TemplateC19, C20 and C21 are bound here, apart from the other TemplateC commands.
            // They run WebFonts, MediaImportChoix and StreamEdit. Their position in the list does
            // not affect routing.
            CommandBindings.Add(new CommandBinding(MyCommands.TemplateC19,          RibbonCommand_WebFonts,                             RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TemplateC20,          RibbonCommand_MediaImportChoix,                     RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.TemplateC21,          RibbonCommand_StreamEdit,                           RibbonCommand_CanExecute));
            // The EVW tasks, media-info and overlay commands join the EVW commands bound above,
            // with their own handlers and the shared enable check.
            CommandBindings.Add(new CommandBinding(MyCommands.EVWTasks,             RibbonCommand_EVWTasks,                             RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.EVWMediasInfo,        RibbonCommand_EVWMediasInfo,                        RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.EVWMediaOverlay,      RibbonCommand_EVWMediaOverlay,                      RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.BookingCacheServer,   RibbonCommand_BookingCacheServer,                   RibbonCommand_CanExecute));
            // Each WindowQuestion command runs the handler with the same suffix, including M2 to
            // M6 for question 3 and the lettered 4a and 4b. All are gated together by
            // RibbonCommand_CanExecute.
            CommandBindings.Add(new CommandBinding(MyCommands.WindowQuestion2,      RibbonCommand_WindowQuestion2,                      RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowQuestion3,      RibbonCommand_WindowQuestion3,                      RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowQuestion3M2,    RibbonCommand_WindowQuestion3M2,                    RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowQuestion3M3,    RibbonCommand_WindowQuestion3M3,                    RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowQuestion3M4,    RibbonCommand_WindowQuestion3M4,                    RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowQuestion3M5,    RibbonCommand_WindowQuestion3M5,                    RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowQuestion3M6,    RibbonCommand_WindowQuestion3M6,                    RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowQuestion4a,     RibbonCommand_WindowQuestion4a,                     RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowQuestion4b,     RibbonCommand_WindowQuestion4b,                     RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowQuestion5,      RibbonCommand_WindowQuestion5,                      RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowQuestion6,      RibbonCommand_WindowQuestion6,                      RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowQuestion7,      RibbonCommand_WindowQuestion7,                      RibbonCommand_CanExecute));
            // Cinema2 to Cinema4 each run their matching handler. They are the last bindings
            // before the view-switching commands.
            CommandBindings.Add(new CommandBinding(MyCommands.WindowCinema2,        RibbonCommand_WindowCinema2,                     RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowCinema3,        RibbonCommand_WindowCinema3,                     RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowCinema4,        RibbonCommand_WindowCinema4,                     RibbonCommand_CanExecute));

            // Views Commands
            CommandBindings.Add(new CommandBinding(MyCommands.WindowsScheduler,     WindowsScheduler_Executed,       ScheduleSave_Enabled));
            // The view-switching commands in this run are gated by ScheduleSave_Enabled, not the
            // general check. Switching to the designer, database, dashboard, preview and the other
            // views is allowed exactly when that save check allows it.
            CommandBindings.Add(new CommandBinding(MyCommands.WindowsDesigner,      WindowsDesigner_Executed,        ScheduleSave_Enabled));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowsDatabase,      WindowsDatabase_Executed,        ScheduleSave_Enabled));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowsDashboard,     WindowsDashboard_Executed,       ScheduleSave_Enabled));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowsPreview,       WindowsPreview_Executed,         ScheduleSave_Enabled));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowsPlayerPCControl, WindowsPlayerPCControl_Executed, ScheduleSave_Enabled));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowsEveryWhereManager, WindowsEveryWhereManager_Executed, ScheduleSave_Enabled));
            // WindowsEveryWhereManager1 runs WindowsEveryWhereManager_Executed1, where the digit
            // follows Executed, not the command-style name. It is a separate method from the
            // handler on the previous line.
            CommandBindings.Add(new CommandBinding(MyCommands.WindowsEveryWhereManager1, WindowsEveryWhereManager_Executed1, ScheduleSave_Enabled));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowsIPTVManager, WindowsIPTVManager_Executed, ScheduleSave_Enabled));
            // The calendar editor view closes the view run and uses the same ScheduleSave_Enabled
            // gate as the other view commands.
            CommandBindings.Add(new CommandBinding(MyCommands.WindowsCalendarEditor, WindowsCalendarEditor_Executed, ScheduleSave_Enabled));

            // Help Commands
            CommandBindings.Add(new CommandBinding(MyCommands.Windows_Parameters1, RibbonCommand_Windows_Parameters1, RibbonCommand_CanExecute));
            // Windows_Parameters1 to 4, plus the lettered 2a, each run their own parameters
            // handler with the shared enable check. Parameters2 and Parameters2a reach different
            // methods.
            CommandBindings.Add(new CommandBinding(MyCommands.Windows_Parameters2, RibbonCommand_Windows_Parameters2, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.Windows_Parameters2a, RibbonCommand_Windows_Parameters2a, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.Windows_Parameters3, RibbonCommand_Windows_Parameters3, RibbonCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(MyCommands.Windows_Parameters4, RibbonCommand_Windows_Parameters4, RibbonCommand_CanExecute));
            // ServerListCommand1 is the last binding added and, like the database commands near
            // the top, has no CanExecute handler. WPF therefore treats it as executable whenever
            // the command reaches this window.
            CommandBindings.Add(new CommandBinding(MyCommands.ServerListCommand1, ServerListCommand1_Executed));
        }
        #endregion // Ribbon Command Handling
    }
}
