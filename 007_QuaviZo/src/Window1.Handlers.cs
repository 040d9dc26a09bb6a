/*
 * Routes the main window's ribbon commands. Cut, Copy, Paste, Delete, Undo and Redo go to the
 * scheduler window or the schedule group parameters window when keyboard focus is inside it, and
 * otherwise to the focused element through the standard ApplicationCommands. View settings change
 * through grille, which applies the change and then redraws the schedule grid. Media commands act
 * on the tree of whichever properties tab is selected. Imports and exports pick a file first and
 * pass it to App together with the selected day column. The page commands do nothing unless the
 * designer window is open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using QuaviZo.sources;

namespace QuaviZo
{
    /// <summary>
    /// The ribbon's handlers that Window1.Commands.cs binds and no other piece holds: each runs the App method or
    /// the panel command of the same purpose.
    /// </summary>
    public partial class Window1
    {
        /// <summary>
        /// Passed by ref to all four choisirFichier calls below, so every import dialog gets, and
        /// may change, the same list.
        /// </summary>
        private List<string> filters = new List<string>();
        /// <summary>What the schedule shows: the content of the time blocks, the grid lines (two kinds), the repeated elements.</summary>
        public bool modeShowTimeBlockContentFL = false, modeShowGrid = true, modeShowGrid1 = false, doNotShowRepetition = false;

        /// <summary>Changes a setting of the schedule's view, then redraws it.</summary>
        private void grille(Action change)
        {
            // The change is applied before the redraw, so updateGrille draws with the new value.
            change();
            // Redraws with the same arguments that ScheduleUpdate_Executed uses.
            updateGrille(0, true, 0);
        }
        /// <summary>
        /// A dialog filter in the usual "label|pattern" form, shared by the zip import and all zip
        /// exports.
        /// </summary>
        private const string zipFilter = "Zip (*.zip)|*.zip";

        /// <summary>The media tree of the properties tab shown (designs when none is).</summary>
        private IInputElement selectedTree()
        {
            // The tabs are checked in order. Any other tab, or no selection, falls back to
            // myLoadOnDemand. The result is an IInputElement so it can serve directly as the
            // target of a routed command.
            if (myTabControlW1.SelectedItem == tabProperties2) return myLoadOnDemand1;
            if (myTabControlW1.SelectedItem == tabProperties3) return myLoadOnDemand2;
            if (myTabControlW1.SelectedItem == tabProperties5) return myLoadOnDemand3;
            if (myTabControlW1.SelectedItem == tabProperties8) return myLoadOnDemand4;
            return myLoadOnDemand;
        }

        private void Cut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // When focus is outside the scheduler, the standard Cut goes to the focused element,
            // so text boxes elsewhere still cut as usual. Copy, Paste and Delete below follow the
            // same focus test.
            if (myApp.wschedulerWindow != null && myApp.wschedulerWindow.IsKeyboardFocusWithin) myApp.wschedulerWindow.Cut_Executed(sender, e);
            else ApplicationCommands.Cut.Execute(null, Keyboard.FocusedElement);
        }

        private void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (myApp.wschedulerWindow != null && myApp.wschedulerWindow.IsKeyboardFocusWithin) myApp.wschedulerWindow.Copy_Executed(sender, e);
            else ApplicationCommands.Copy.Execute(null, Keyboard.FocusedElement);
        }

        private void Paste_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (myApp.wschedulerWindow != null && myApp.wschedulerWindow.IsKeyboardFocusWithin) myApp.wschedulerWindow.Paste_Executed(sender, e);
            else ApplicationCommands.Paste.Execute(null, Keyboard.FocusedElement);
        }

        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // This focus-driven Delete calls the scheduler's Delete_Executed. The ribbon's
            // schedule delete further down calls its Cut_Executed instead.
            if (myApp.wschedulerWindow != null && myApp.wschedulerWindow.IsKeyboardFocusWithin) myApp.wschedulerWindow.Delete_Executed(sender, e);
            else ApplicationCommands.Delete.Execute(null, Keyboard.FocusedElement);
        }

        private void Copy_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // The enabled state uses the same focus test as execution, so the button reflects the
            // target that would actually run.
            if (myApp.wschedulerWindow != null && myApp.wschedulerWindow.IsKeyboardFocusWithin) myApp.wschedulerWindow.Copy_Enabled(sender, e);
            else e.CanExecute = ApplicationCommands.Copy.CanExecute(null, Keyboard.FocusedElement);
        }

        private void Paste_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (myApp.wschedulerWindow != null && myApp.wschedulerWindow.IsKeyboardFocusWithin) myApp.wschedulerWindow.Paste_Enabled(sender, e);
            else e.CanExecute = ApplicationCommands.Paste.CanExecute(null, Keyboard.FocusedElement);
        }

        private void RibbonCommand_Undo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Undo goes to the schedule group parameters window only while it holds keyboard
            // focus; Redo below follows the same rule.
            if (myApp.wscheduleGroupParameters != null && myApp.wscheduleGroupParameters.IsKeyboardFocusWithin) myApp.wscheduleGroupParameters.clickUndo();
            else ApplicationCommands.Undo.Execute(null, Keyboard.FocusedElement);
        }

        private void RibbonCommand_Undo_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled whenever that window has focus, without asking whether it has anything to
            // undo.
            e.CanExecute = (myApp.wscheduleGroupParameters != null && myApp.wscheduleGroupParameters.IsKeyboardFocusWithin) || ApplicationCommands.Undo.CanExecute(null, Keyboard.FocusedElement);
        }

        private void RibbonCommand_Redo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (myApp.wscheduleGroupParameters != null && myApp.wscheduleGroupParameters.IsKeyboardFocusWithin) myApp.wscheduleGroupParameters.clickRedo();
            else ApplicationCommands.Redo.Execute(null, Keyboard.FocusedElement);
        }

        private void RibbonCommand_Redo_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (myApp.wscheduleGroupParameters != null && myApp.wscheduleGroupParameters.IsKeyboardFocusWithin) || ApplicationCommands.Redo.CanExecute(null, Keyboard.FocusedElement);
        }

        private void Options_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A modal dialog owned by the main window, so it stays on top of it and blocks it
            // until closed.
            EcranOptions eo = new EcranOptions();
            eo.Owner = this;
            eo.ShowDialog();
        }

        private void ScheduleSave_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Save needs both a connection and a loaded schedule. Copy uses the same test, while
            // ScheduleOther needs only the connection.
            e.CanExecute = myApp.SEMode.Connect && MyScheduler != null;
        }

        private void ScheduleOther_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = myApp.SEMode.Connect;
        }

        private void ScheduleCopy_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = myApp.SEMode.Connect && MyScheduler != null;
        }

        private void ScheduleDelete_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Schedule delete is enabled exactly when the scheduler would allow Copy. With no
            // scheduler window, CanExecute keeps its default of false.
            if (myApp.wschedulerWindow != null) myApp.wschedulerWindow.Copy_Enabled(sender, e);
        }

        private void SchedulePaste_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (myApp.wschedulerWindow != null) myApp.wschedulerWindow.Paste_Enabled(sender, e);
        }

        private void ScheduleProperties_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ScheduleProperties1();
        }

        private void ScheduleOther_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The same call as WindowsScheduler_Executed and the first step of
            // ScheduleNew_Executed.
            myApp.openschedulerWindow(1, true);
        }

        private void ScheduleSave_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            regardeModif(0, true);
        }

        private void ScheduleUpdate_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            updateGrille(0, true, 0);
        }

        private void SchedulePublish_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The local publish uses mode 0; SchedulePreview_Executed calls the same method with
            // 2.
            SchedulePublish_ExecutedForLocal(0);
        }

        private void SchedulePublishAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // PublishAll and RibbonCommand_PublishX differ only in the fourth argument, false here
            // and true there.
            SchedulePublishAll1(myApp.selectedScheduleLevel, 0, 1, false, "");
        }

        private void messageU_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            myApp.openMessageUWindow(true);
        }

        private void wa_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            myApp.demarreWA();
        }

        private void SchedulePreview_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SchedulePublish_ExecutedForLocal(2);
        }

        private void ScheduleNew_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens the scheduler window first, then the same properties dialog as
            // ScheduleProperties_Executed.
            myApp.openschedulerWindow(1, true);
            ScheduleProperties1();
        }

        private void ScheduleDelete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The ribbon's schedule delete calls the scheduler's Cut_Executed. Copy and Paste
            // below also go straight to the scheduler. All three do nothing when the scheduler
            // window is closed.
            if (myApp.wschedulerWindow != null) myApp.wschedulerWindow.Cut_Executed(sender, e);
        }

        private void ScheduleCopy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (myApp.wschedulerWindow != null) myApp.wschedulerWindow.Copy_Executed(sender, e);
        }

        private void SchedulePaste_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (myApp.wschedulerWindow != null) myApp.wschedulerWindow.Paste_Executed(sender, e);
        }

        private void RibbonCommand_Schedule_Import(object sender, ExecutedRoutedEventArgs e)
        {
            // A null return means nothing is imported. The chosen file goes to the day column
            // selected in the grid. The import handlers differ only in the filter and extension
            // they pass; the Chyro import passes no extension.
            string f = myApp.choisirFichier(myApp.TVT.getMessage(132), myApp.customImportDir, myApp.TVT.getMessage(447), "xml", ref filters);
            if (f != null) myApp.ImportSchedule(f, getColonneSelectionnee());
        }

        private void RibbonCommand_Schedule_ImportChyro(object sender, ExecutedRoutedEventArgs e)
        {
            string f = myApp.choisirFichier(myApp.TVT.getMessage(132), myApp.customImportDir, myApp.TVT.getMessage(133), null, ref filters);
            if (f != null) myApp.ImportChyro(f, getColonneSelectionnee());
        }

        private void RibbonCommand_Schedule_ImportZip(object sender, ExecutedRoutedEventArgs e)
        {
            string f = myApp.choisirFichier(myApp.TVT.getMessage(132), myApp.customImportDir, zipFilter, "zip", ref filters);
            // The zip import is called with false and three empty strings.
            if (f != null) myApp.ImportScheduleZip(f, getColonneSelectionnee(), false, "", "", "");
        }

        private void RibbonCommand_Schedule_ExportZip(object sender, ExecutedRoutedEventArgs e)
        {
            string f = myApp.saveFileDialog(myApp.TVT.getMessage(812), "schedule.zip", null, zipFilter, "zip");
            // The three zip exports differ only in the last two flags: (true, false) here, (false,
            // false) and (true, true) below. The video export passes the same (true, false) as
            // this one.
            if (f != null) myApp.ExportScheduleZip(f, getColonneSelectionnee(), true, false);
        }

        private void RibbonCommand_Schedule_ExportZip1(object sender, ExecutedRoutedEventArgs e)
        {
            string f = myApp.saveFileDialog(myApp.TVT.getMessage(812), "schedule.zip", null, zipFilter, "zip");
            if (f != null) myApp.ExportScheduleZip(f, getColonneSelectionnee(), false, false);
        }

        private void RibbonCommand_Schedule_ExportZip2(object sender, ExecutedRoutedEventArgs e)
        {
            string f = myApp.saveFileDialog(myApp.TVT.getMessage(812), "schedule.zip", null, zipFilter, "zip");
            if (f != null) myApp.ExportScheduleZip(f, getColonneSelectionnee(), true, true);
        }

        private void RibbonCommand_ScheduleTransforme(object sender, ExecutedRoutedEventArgs e)
        {
            string f = myApp.choisirFichier(myApp.TVT.getMessage(132), myApp.customImportDir, myApp.TVT.getMessage(922), "xlsx", ref filters);
            // Example: for a chosen file named plan.xlsx, "plan" is passed as the first argument
            // and the full path as the second.
            if (f != null) myApp.importeExcel(System.IO.Path.GetFileNameWithoutExtension(f), f);
        }

        private void RibbonCommand_Schedule_ExportBesat(object sender, ExecutedRoutedEventArgs e)
        {
            // No file dialog here: the logs are looked up for the current schedule level and
            // selected column, with an empty string as the last argument.
            myApp.chercheBesatLogs(myApp.selectedScheduleLevel, getColonneSelectionnee(), "");
        }

        private void RibbonCommand_Schedule_ExportVideo(object sender, ExecutedRoutedEventArgs e)
        {
            string f = myApp.saveFileDialog(myApp.TVT.getMessage(812), "schedule.zip", null, zipFilter, "zip");
            if (f != null) myApp.ExportScheduleZip(f, getColonneSelectionnee(), true, false);
        }

        private void RibbonCommand_Schedule_ScreenCapture(object sender, ExecutedRoutedEventArgs e)
        {
            // closecapture(false) runs before the new capture window is created, and the new
            // window then takes the ScreenCaptureDoItW reference.
            closecapture(false);
            ScreenCaptureDoItW = new ScreenCaptureDoIt();
            ScreenCaptureDoItW.Show();
        }

        private void RibbonCommand_PublishX(object sender, ExecutedRoutedEventArgs e)
        {
            SchedulePublishAll1(myApp.selectedScheduleLevel, 0, 1, true, "");
        }

        /// <summary>
        /// Columns shows the maximum number of day columns. Columns1 and Columns2 fix the count at
        /// one and two.
        /// </summary>
        private void RibbonCommand_Schedule_Columns(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.DayNumber = ScheduleSettings.MaxDayNumber);

        private void RibbonCommand_Schedule_Columns1(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.DayNumber = 1);

        private void RibbonCommand_Schedule_Columns2(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.DayNumber = 2);

        /// <summary>
        /// TimeSlot is in seconds: 60 * 60 = 3600 for one hour, down to 1 * 60 = 60 for one minute
        /// in TimeSlot6.
        /// </summary>
        private void RibbonCommand_Windows_TimeSlot1(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.TimeSlot = 60 * 60);

        private void RibbonCommand_Windows_TimeSlot2(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.TimeSlot = 30 * 60);

        private void RibbonCommand_Windows_TimeSlot3(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.TimeSlot = 15 * 60);

        private void RibbonCommand_Windows_TimeSlot4(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.TimeSlot = 10 * 60);

        private void RibbonCommand_Windows_TimeSlot5(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.TimeSlot = 5 * 60);

        private void RibbonCommand_Windows_TimeSlot6(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.TimeSlot = 1 * 60);

        /// <summary>
        /// Each handler sets one start hour: TimeHour1 gives 0, and so on up to TimeHour24, which
        /// gives 23.
        /// </summary>
        private void RibbonCommand_Windows_TimeHour1(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.startHour = 0);

        private void RibbonCommand_Windows_TimeHour2(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.startHour = 1);

        private void RibbonCommand_Windows_TimeHour3(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.startHour = 2);

        private void RibbonCommand_Windows_TimeHour4(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.startHour = 3);

        private void RibbonCommand_Windows_TimeHour5(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.startHour = 4);

        private void RibbonCommand_Windows_TimeHour6(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.startHour = 5);

        private void RibbonCommand_Windows_TimeHour7(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.startHour = 6);

        private void RibbonCommand_Windows_TimeHour8(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.startHour = 7);

        private void RibbonCommand_Windows_TimeHour9(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.startHour = 8);

        private void RibbonCommand_Windows_TimeHour10(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.startHour = 9);

        private void RibbonCommand_Windows_TimeHour11(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.startHour = 10);

        private void RibbonCommand_Windows_TimeHour12(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.startHour = 11);

        private void RibbonCommand_Windows_TimeHour13(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.startHour = 12);

        private void RibbonCommand_Windows_TimeHour14(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.startHour = 13);

        private void RibbonCommand_Windows_TimeHour15(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.startHour = 14);

        private void RibbonCommand_Windows_TimeHour16(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.startHour = 15);

        private void RibbonCommand_Windows_TimeHour17(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.startHour = 16);

        private void RibbonCommand_Windows_TimeHour18(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.startHour = 17);

        private void RibbonCommand_Windows_TimeHour19(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.startHour = 18);

        private void RibbonCommand_Windows_TimeHour20(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.startHour = 19);

        private void RibbonCommand_Windows_TimeHour21(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.startHour = 20);

        private void RibbonCommand_Windows_TimeHour22(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.startHour = 21);

        private void RibbonCommand_Windows_TimeHour23(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.startHour = 22);

        private void RibbonCommand_Windows_TimeHour24(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.startHour = 23);

        private void RibbonCommand_Windows_choixLangue(object sender, ExecutedRoutedEventArgs e)
        {
            sources.ChoixLangue cl = new sources.ChoixLangue(Left + 100, Top + 100);
            cl.Owner = this;
            cl.ShowDialog();
            // A com of 0 means no language was chosen and nothing changes. Otherwise langue stores
            // com - 1 (com 1 gives 0), the config is saved, and executeConfig receives the
            // unshifted com.
            if (cl.com != 0)
            {
                myApp.myTVTOptions.langue = cl.com - 1;
                myApp.saveConfig();
                myApp.executeConfig(cl.com);
            }
        }

        private void RibbonCommand_Windows_TimeBlock1(object sender, ExecutedRoutedEventArgs e)
        {
            myApp.opentimeBlockWindow();
        }

        /// <summary>
        /// The slice height grows by 5 with no upper limit.
        /// </summary>
        private void RibbonCommand_Windows_TimeBlock2(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.TimeSlotSliceHeight += 5);

        /// <summary>
        /// Shrinks by 5 but never below 10. Example: 20 becomes 15, and 12 becomes 10.
        /// </summary>
        private void RibbonCommand_Windows_TimeBlock3(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.TimeSlotSliceHeight = Math.Max(10, ScheduleSettings.TimeSlotSliceHeight - 5));

        private void RibbonCommand_Windows_TimeBlockParameters(object sender, ExecutedRoutedEventArgs e)
        {
            myApp.opentimeBlockWindow();
        }

        /// <summary>
        /// Resets the slice height to 20.
        /// </summary>
        private void RibbonCommand_Windows_TimeBlock4(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.TimeSlotSliceHeight = 20);

        /// <summary>
        /// TimeBlock6, 7 and 8 show 24, 12 and 6 hours.
        /// </summary>
        private void RibbonCommand_Windows_TimeBlock6(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.nbHours = 24);

        private void RibbonCommand_Windows_TimeBlock7(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.nbHours = 12);

        private void RibbonCommand_Windows_TimeBlock8(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.nbHours = 6);

        /// <summary>
        /// ChangeMode and ChangeModeInv do the same as Columns1 and Columns.
        /// </summary>
        private void RibbonCommand_Windows_TimeBlockChangeMode(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.DayNumber = 1);

        private void RibbonCommand_Windows_TimeBlockChangeModeInv(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.DayNumber = ScheduleSettings.MaxDayNumber);

        /// <summary>
        /// Both settings change inside one action, so the grid is redrawn only once.
        /// </summary>
        private void RibbonCommand_Windows_TimeBlockEtendreJounee(object sender, ExecutedRoutedEventArgs e) => grille(() => { ScheduleSettings.startHour = 0; ScheduleSettings.nbHours = 24; });

        /// <summary>
        /// This flag is kept on App.SEMode, unlike the three flags of this class below.
        /// </summary>
        private void RibbonCommand_Windows_ModeShowGrille(object sender, ExecutedRoutedEventArgs e) => grille(() => myApp.SEMode.ModeShowGrille = !myApp.SEMode.ModeShowGrille);

        private void RibbonCommand_Windows_ModeShowTimeBlockContentFL(object sender, ExecutedRoutedEventArgs e) => grille(() => modeShowTimeBlockContentFL = !modeShowTimeBlockContentFL);

        private void RibbonCommand_Windows_ModeShowGrid(object sender, ExecutedRoutedEventArgs e) => grille(() => modeShowGrid = !modeShowGrid);

        private void RibbonCommand_Windows_ModeShowGrid1(object sender, ExecutedRoutedEventArgs e) => grille(() => modeShowGrid1 = !modeShowGrid1);

        private void RibbonCommand_Windows_doNotShowRepetition(object sender, ExecutedRoutedEventArgs e) => grille(() => doNotShowRepetition = !doNotShowRepetition);

        /// <summary>
        /// Cycles the width from 120 to 180 to 240 and back to 120. Any width of 240 or more resets
        /// to 120. A smaller width steps up by 60, for example 100, 160, 220, 280, then 120.
        /// </summary>
        private void RibbonCommand_Windows_DayColumnWidth(object sender, ExecutedRoutedEventArgs e) => grille(() => ScheduleSettings.DayColumnWidth = ScheduleSettings.DayColumnWidth >= 240 ? 120 : ScheduleSettings.DayColumnWidth + 60);

        private void RibbonCommand_Template1(object sender, ExecutedRoutedEventArgs e)
        {
            myApp.openPageEdit(true);
        }

        private void RibbonCommand_MediaUpdate(object sender, ExecutedRoutedEventArgs e)
        {
            RibbonCommand_MediaUpdate();
        }

        private void RibbonCommand_MediaAdd(object sender, ExecutedRoutedEventArgs e)
        {
            // Runs the tree's add command with the selected tree as target, so that tree's own
            // handler adds the item.
            LoadOnDemandDemoControl.LoadOnDemandDemo_AddElement.Execute(null, selectedTree());
        }

        private void RibbonCommand_MediaImportAll(object sender, ExecutedRoutedEventArgs e)
        {
            // Passes the selected item of that tree, or 0 when the target is not a
            // LoadOnDemandDemoControl. The flag is false here and true for ImportPictures.
            myApp.importMediaItemsAll(selectedTree() is LoadOnDemandDemoControl t ? t.selMediaItems : 0, false);
        }

        private void RibbonCommand_MediaEncrypt(object sender, ExecutedRoutedEventArgs e)
        {
            // the video selected is encoded again with encryption (the tree's update, which asks first), when the station encrypts videos
            if (myApp.chercheSiDoitCrypterVideo(myLoadOnDemand1.selMediaItems)) LoadOnDemandDemoControl.LoadOnDemandDemo_UpdateElement.Execute(null, myLoadOnDemand1);
        }

        private void RibbonCommand_MediaImportPictures(object sender, ExecutedRoutedEventArgs e)
        {
            myApp.importMediaItemsAll(selectedTree() is LoadOnDemandDemoControl t ? t.selMediaItems : 0, true);
        }

        private void RibbonCommand_PagesSave(object sender, ExecutedRoutedEventArgs e)
        {
            // Each page command forwards to the designer window and does nothing when it is not
            // open.
            if (myApp.wPageEdit != null) myApp.wPageEdit.save();
        }

        private void RibbonCommand_PagesSaveAs(object sender, ExecutedRoutedEventArgs e)
        {
            if (myApp.wPageEdit != null) myApp.wPageEdit.saveAs();
        }

        private void RibbonCommand_PagesDelete(object sender, ExecutedRoutedEventArgs e)
        {
            if (myApp.wPageEdit != null) myApp.wPageEdit.delete();
        }

        private void RibbonCommand_PagesParameters(object sender, ExecutedRoutedEventArgs e)
        {
            if (myApp.wPageEdit != null) myApp.wPageEdit.parameters();
        }

        private void RibbonCommand_PagesUndo(object sender, ExecutedRoutedEventArgs e)
        {
            if (myApp.wPageEdit != null) myApp.wPageEdit.undo();
        }

        private void RibbonCommand_PagesRedo(object sender, ExecutedRoutedEventArgs e)
        {
            if (myApp.wPageEdit != null) myApp.wPageEdit.redo();
        }

        private void RibbonCommand_PagesPreview(object sender, ExecutedRoutedEventArgs e)
        {
            if (myApp.wPageEdit != null) myApp.wPageEdit.preview();
        }

        private void RibbonCommand_MediaAddURL(object sender, ExecutedRoutedEventArgs e)
        {
            // The second argument names the service: empty for a plain URL, or "Facebook" and
            // "Twitter" below.
            myApp.creeMediaWeb(0, "");
        }

        private void RibbonCommand_MediaAddFacebook(object sender, ExecutedRoutedEventArgs e)
        {
            myApp.creeMediaWeb(0, "Facebook");
        }

        private void RibbonCommand_MediaAddCinema(object sender, ExecutedRoutedEventArgs e)
        {
            // a new cinema listing, its cinemas in the cinema panel
            int id = myApp.creeMediaWeb(4, "");
            // An ID of 0 means nothing was created, so the cinema panel is not opened.
            if (id == 0) return;
            myApp.openCinemaWindow(true, true);
            // The window is checked again after opening, because the reference may still be null.
            if (myApp.wCinemaWindow != null) myApp.wCinemaWindow.loadXMLFormID(id);
        }

        private void RibbonCommand_MediaAddTwitter(object sender, ExecutedRoutedEventArgs e)
        {
            myApp.creeMediaWeb(0, "Twitter");
        }

        private void RibbonCommand_Windows_Column(object sender, ExecutedRoutedEventArgs e)
        {
            // Redraws the grid after the menu call, the same redraw that grille does.
            myApp.showMenu(0);
            updateGrille(0, true, 0);
        }

        private void RibbonCommand_Windows_SaveLayout(object sender, ExecutedRoutedEventArgs e)
        {
            myApp.saveLayout();
        }

        private void WindowsScheduler_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            myApp.openschedulerWindow(1, true);
        }

        private void WindowsDesigner_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            myApp.openPageEdit(true);
        }

        private void WindowsDatabase_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            myApp.openContainerForDatabase();
        }

        private void WindowsDashboard_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            myApp.openDashboardWindow(true, true);
        }

        private void WindowsPreview_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            myApp.openParameters();
        }

        private void WindowsPlayerPCControl_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            myApp.openContainerForScheduleLevel();
            // Opens the container, then switches the main tab control to tabProperties7.
            myTabControlW1.SelectedItem = tabProperties7;
        }

        private void WindowsEveryWhereManager_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            myApp.openeveryWhereWindow(true);
        }

        private void WindowsEveryWhereManager_Executed1(object sender, ExecutedRoutedEventArgs e)
        {
            myApp.openEveryWherePlannedWindows(true, true);
        }

        private void WindowsIPTVManager_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens the head dashboard for the currently selected application.
            myApp.openHeadDashboard(myApp.selectedApplication);
        }

        private void WindowsCalendarEditor_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // the booking calendars' editor, on the user's booking configuration as the head dashboard's tile 122 opens it
            new specificOptions12V2(myApp.myTELREVEXUser != null ? myApp.myTELREVEXUser.bookingConfigurationNum : 0, 0) { Owner = this }.ShowDialog();
        }

        private void RibbonCommand_Windows_Parameters1(object sender, ExecutedRoutedEventArgs e)
        {
            // Welcome and matru1Window are shown modally, owned by the main window.
            sources.Welcome w = new sources.Welcome();
            w.Owner = this;
            w.ShowDialog();
        }

        private void RibbonCommand_Windows_Parameters2(object sender, ExecutedRoutedEventArgs e)
        {
            sources.matru1Window w = new sources.matru1Window();
            w.Owner = this;
            w.ShowDialog();
        }

        private void RibbonCommand_Windows_Parameters2a(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens the log file editor window through App.
            myApp.openLogFileEditorWindow();
        }
    }
}
