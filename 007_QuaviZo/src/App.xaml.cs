/*
 * Opens, restores or closes the panels of the main window's dock container, and switches the
 * ribbon by setting the SEMode flags. Most panel methods use one toggle pattern. A null field
 * creates the panel and adds it. A panel found in ClosedPanels is restored and usually activated.
 * Otherwise the panel is closed and its field set to null, so a second call undoes the first. The
 * panel fields are the only state kept between calls, and a caught exception is logged through
 * TELREVEX.AjouteDebug and usually nulls the field so the next call builds a new panel. Three
 * methods instead show modal dialogs and then reload the IDParameters page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using DevExpress.Xpf.Core;
using QuaviZo.sources;
using DevExpress.Xpf.Docking;
using ColorPickerWPF;
using System.Security.Principal;


namespace QuaviZo
{
    /// <summary>
    /// Logique d'interaction pour App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Sets exactly one of the seven SEMode flags to true and the other six to false, then
        /// selects the matching ribbon tab. For example, mode 2 leaves only SEMode.EDesign true and
        /// selects W1.SecondPage. A mode outside 0 to 6 matches no case and changes neither the
        /// flags nor the selected tab.
        /// </summary>
        public void showMenu(int mode)
        {
            switch (mode)
            {
                case 0:
                    SEMode.Schedule = true;
                    SEMode.ScheduleGroup = false;
                    SEMode.EDesign = false;
                    SEMode.BDDWindow = false;
                    SEMode.DashboardWindow = false;
                    SEMode.EveryWhere = false;
                    SEMode.Survey = false;

                    // The flags are written before the tab is selected, so code that runs when the
                    // selection changes reads the new mode rather than the previous one.
                    W1.MenuPrincipal.IsSelected = true;
                break;
                case 1:
                    SEMode.Schedule = false;
                    SEMode.ScheduleGroup = true;
                    SEMode.EDesign = false;
                    SEMode.BDDWindow = false;
                    SEMode.DashboardWindow = false;
                    SEMode.EveryWhere = false;
                    SEMode.Survey = false;

                    W1.scheduleGroupTab.IsSelected = true;
                break;
                case 2:
                    SEMode.Schedule = false;
                    SEMode.ScheduleGroup = false;
                    SEMode.EDesign = true;
                    SEMode.BDDWindow = false;
                    SEMode.DashboardWindow = false;
                    SEMode.EveryWhere = false;
                    SEMode.Survey = false;

                    W1.SecondPage.IsSelected = true;
                break;
                case 3:
                    SEMode.Schedule = false;
                    SEMode.ScheduleGroup = false;
                    SEMode.EDesign = false;
                    SEMode.BDDWindow = true;
                    SEMode.DashboardWindow = false;
                    SEMode.EveryWhere = false;
                    SEMode.Survey = false;

                    W1.BDDWindowTab.IsSelected = true;
                break;
                case 4:
                    SEMode.Schedule = false;
                    SEMode.ScheduleGroup = false;
                    SEMode.EDesign = false;
                    SEMode.BDDWindow = false;
                    SEMode.DashboardWindow = true;
                    SEMode.EveryWhere = false;
                    SEMode.Survey = false;

                    W1.DashboardWindowTab.IsSelected = true;
                break;
                case 5:
                    SEMode.Schedule = false;
                    SEMode.ScheduleGroup = false;
                    SEMode.EDesign = false;
                    SEMode.BDDWindow = false;
                    SEMode.DashboardWindow = false;
                    SEMode.EveryWhere = true;
                    SEMode.Survey = false;

                    W1.everyWhereRibbonTab.IsSelected = true;
                break;
                case 6:
                    SEMode.Schedule = false;
                    SEMode.ScheduleGroup = false;
                    SEMode.EDesign = false;
                    SEMode.BDDWindow = false;
                    SEMode.DashboardWindow = false;
                    SEMode.EveryWhere = false;
                    SEMode.Survey = true;

                    W1.QuestionWindowTab.IsSelected = true;
                break;                
            }
        }


        /// <summary>
        /// Only brings an existing schedule group panel to the front. When wscheduleGroupParameters
        /// is null it does nothing and creates nothing; openScheduleGroupWindow is the method that
        /// builds the panel.
        /// </summary>
        public void showScheduleGroupWindow()
        {
            if (wscheduleGroupParameters != null)
            {
                W1.DemoDockContainer.DockController.Activate(wscheduleGroupParameters);
            }
        }


        /// <summary>
        /// Toggles the schedule group panel, but only for permitted users. With force true, a panel
        /// that is already open is left as it is instead of being closed.
        /// </summary>
        public void openScheduleGroupWindow(bool selected, bool force)
        {
            try
            {
                // Returns early only when bit 0x1000000 of bufVX[3] is clear and, for each of
                // rights 42, 49, 50, 52 and 53, the user is null or that entry is zero. So the bit
                // being set, or a nonzero value at any one of those five indices, lets the method
                // go on. A null user with the bit clear always returns here.
                if (((TELREVEX.telrevex.tvto.bufVX[3] & 0x1000000) != 0x1000000)
                    && ((myTELREVEXUser == null) || (myTELREVEXUser.R.rights[42] == 0))
                    && ((myTELREVEXUser == null) || (myTELREVEXUser.R.rights[49] == 0))
                    && ((myTELREVEXUser == null) || (myTELREVEXUser.R.rights[50] == 0))
                    && ((myTELREVEXUser == null) || (myTELREVEXUser.R.rights[52] == 0))
                    && ((myTELREVEXUser == null) || (myTELREVEXUser.R.rights[53] == 0))
                    )
                    return;

                // The first call creates the panel and adds it to W1.documentContainer without
                // activating it; showScheduleGroupWindow can bring it forward later.
                if (wscheduleGroupParameters == null)
                {
                    wscheduleGroupParameters = new scheduleGroupParameters();
                    W1.documentContainer.Add(wscheduleGroupParameters);
                }
                else
                {
                    // A panel the user closed is still referenced by the field, so it is restored
                    // rather than rebuilt. The null and Count checks keep Contains from running on
                    // a missing or empty list.
                    if ((W1.DemoDockContainer.ClosedPanels != null)
                        && (W1.DemoDockContainer.ClosedPanels.Count > 0)
                        && (W1.DemoDockContainer.ClosedPanels.Contains(wscheduleGroupParameters)))
                    {
                        W1.DemoDockContainer.DockController.Restore(wscheduleGroupParameters);
                    }
                    else
                    {
                        // With force false, an open panel is closed and the reference dropped, so
                        // the next call creates a fresh instance. With force true, neither branch
                        // runs and the panel stays open.
                        if (force == false)
                        {
                            W1.DemoDockContainer.DockController.Close(wscheduleGroupParameters);
                            wscheduleGroupParameters = null;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                // Clearing the field after a failure makes the next call start again from creation
                // instead of reusing a panel left in an unknown state.
                TELREVEX.AjouteDebug("openscheduleGroupWindow error:" + error.Message);
                wscheduleGroupParameters = null;
            }
        }

        /// <summary>
        /// Shows the lists dialog modally for users who pass autorise(31, true), then reloads the
        /// IDParameters page if one is loaded. The other two dialog methods below follow the same
        /// sequence.
        /// </summary>
        public void openIDListesWindow()
        {
            try
            {
                if (!autorise(31, true)) return;
                // ShowDialog does not return until the dialog closes, so arreteDeTester stays true
                // for the whole time the dialog is on screen and is reset right after it closes.
                arreteDeTester = true;
                IDListesWindow myWindow = new IDListesWindow();
                // Making the main window the owner keeps the dialog above it and ties the dialog
                // to that window while it is open.
                myWindow.Owner = App.Current.MainWindow;
                myWindow.ShowDialog();
                arreteDeTester = false;
                // The current page's closeVLC runs before the frame of wIDParametersWindow
                // navigates to a new IDParameters instance, so the old page is told to close
                // before it is replaced.
                if (wIDParameters != null)
                {
                    if (wIDParameters != null)
                    {
                        wIDParameters.closeVLC();
                    }
                    IDParameters wIDParameters1 = new IDParameters();
                    wIDParametersWindow.myFrame.NavigationService.Navigate(wIDParameters1);
                }


            }
            catch (Exception error)
            {
                TELREVEX.AjouteDebug("openIDListesWindow error:" + error.Message);
            }



        }

        /// <summary>
        /// Same sequence as openIDListesWindow, but with the category dialog: the autorise(31,
        /// true) check, arreteDeTester held true around ShowDialog, then closeVLC and a fresh
        /// IDParameters page when one is loaded.
        /// </summary>
        public void openIDCategoryWindow()
        {
            try
            {
                if (!autorise(31, true)) return;

                arreteDeTester = true;
                IDCategoryWindow myWindow = new IDCategoryWindow();
                myWindow.Owner = App.Current.MainWindow;
                myWindow.ShowDialog();
                arreteDeTester = false;
                if (wIDParameters != null)
                {
                    if (wIDParameters != null)
                    {
                        wIDParameters.closeVLC();
                    }
                    IDParameters wIDParameters1 = new IDParameters();
                    wIDParametersWindow.myFrame.NavigationService.Navigate(wIDParameters1);
                }


            }
            catch (Exception error)
            {
                TELREVEX.AjouteDebug("openIDCategoryWindow error:" + error.Message);
            }



        }
        /// <summary>
        /// Same sequence again, except the dialog is kept in wIDRensManagementWindow rather than in
        /// a local variable.
        /// </summary>
        public void openIDRensManagementWindow()
        {
            try
            {
                if (!autorise(31, true)) return;


                arreteDeTester = true;
                // The field holds the dialog only while ShowDialog is blocking and is nulled as
                // soon as it returns, so it is non-null only while this dialog is open.
                wIDRensManagementWindow = new IDRensManagement();
                wIDRensManagementWindow.Owner = App.Current.MainWindow;
                wIDRensManagementWindow.ShowDialog();
                wIDRensManagementWindow = null;
                arreteDeTester = false;
                if (wIDParameters != null)
                {
                    if (wIDParameters != null)
                    {
                        wIDParameters.closeVLC();
                    }
                    IDParameters wIDParameters1 = new IDParameters();
                    wIDParametersWindow.myFrame.NavigationService.Navigate(wIDParameters1);
                }


            }
            catch (Exception error)
            {
                TELREVEX.AjouteDebug("openIDListesWindow error:" + error.Message);
            }



        }


        /// <summary>
        /// Toggles the loop panel as a floating window whose size and position come from
        /// TELREVEX.userOptions.bufVX. Restoring a closed panel also activates it. There is no
        /// force parameter, so a call made while the panel is open always closes it.
        /// </summary>
        public void openLoopWindow()
        {
            try
            {
                if (wLoopWindow == null)
                {
                    wLoopWindow = new LoopWindow();

                    // Clamps the stored size before it is used, writing the clamped values back
                    // into userOptions: width slot 16 is at least 160 and height slot 17 is at
                    // least 320. For example, a stored 100 by 500 becomes 160 by 500, and 200 by
                    // 600 is kept.
                    if (TELREVEX.userOptions.bufVX[16] < 160) TELREVEX.userOptions.bufVX[16] = (160);
                    if (TELREVEX.userOptions.bufVX[17] < 320) TELREVEX.userOptions.bufVX[17] = (320);

                    Rect floatBounds = new Rect((TELREVEX.userOptions.bufVX[12]), (TELREVEX.userOptions.bufVX[13]), (TELREVEX.userOptions.bufVX[16]), (TELREVEX.userOptions.bufVX[17]));

                    // Location is taken from slots 12 and 13 without any clamping, and size from
                    // the clamped slots 16 and 17.
                    FloatGroup floatGroup = new FloatGroup
                    {
                        FloatSize = new Size((TELREVEX.userOptions.bufVX[16]), (TELREVEX.userOptions.bufVX[17])),
                        FloatLocation = new Point((TELREVEX.userOptions.bufVX[12]), (TELREVEX.userOptions.bufVX[13])),
                    };

                    // Putting the panel in a new FloatGroup added to FloatGroups makes it open
                    // floating at the stored location instead of docked in a container.
                    floatGroup.Items.Add(wLoopWindow);
                    W1.DemoDockContainer.FloatGroups.Add(floatGroup);


                }
                else
                {
                    if ((W1.DemoDockContainer.ClosedPanels != null)
                        && (W1.DemoDockContainer.ClosedPanels.Count > 0)
                        && (W1.DemoDockContainer.ClosedPanels.Contains(wLoopWindow)))
                    {
                        W1.DemoDockContainer.DockController.Restore(wLoopWindow);
                        W1.DemoDockContainer.DockController.Activate(wLoopWindow);
                    }
                    else
                    {
                        W1.DemoDockContainer.DockController.Close(wLoopWindow);
                        wLoopWindow = null;

                    }
                }
            }
            catch (Exception error)
            {
                TELREVEX.AjouteDebug("openLoopWindow error:" + error.Message);
                wLoopWindow = null;
            }

        }

        /// <summary>
        /// Same floating toggle as openLoopWindow for the time block panel, using size slots 18 and
        /// 19 and location slots 14 and 15.
        /// </summary>
        public void opentimeBlockWindow()
        {
            try
            {
                if (wtimeBlockWindow == null)
                {
                    wtimeBlockWindow = new timeBlockWindow();

                    // The minimum size here is 420 wide by 200 high, and the clamped values are
                    // written back into userOptions. For example, a stored 300 by 250 becomes 420
                    // by 250.
                    if (TELREVEX.userOptions.bufVX[18] < 420) TELREVEX.userOptions.bufVX[18] = (420);
                    if (TELREVEX.userOptions.bufVX[19] < 200) TELREVEX.userOptions.bufVX[19] = (200);

                    FloatGroup floatGroup = new FloatGroup
                    {
                        FloatSize = new Size((TELREVEX.userOptions.bufVX[18]), (TELREVEX.userOptions.bufVX[19])),
                        FloatLocation = new Point((TELREVEX.userOptions.bufVX[14]), (TELREVEX.userOptions.bufVX[15])),
                    };

                    floatGroup.Items.Add(wtimeBlockWindow);

                    W1.DemoDockContainer.FloatGroups.Add(floatGroup);


                }
                else
                {
                    if ((W1.DemoDockContainer.ClosedPanels != null)
                        && (W1.DemoDockContainer.ClosedPanels.Count > 0)
                        && (W1.DemoDockContainer.ClosedPanels.Contains(wtimeBlockWindow)))
                    {
                        W1.DemoDockContainer.DockController.Restore(wtimeBlockWindow);
                        W1.DemoDockContainer.DockController.Activate(wtimeBlockWindow);
                    }
                    else
                    {
                        W1.DemoDockContainer.DockController.Close(wtimeBlockWindow);
                        wtimeBlockWindow = null;

                    }
                }
            }
            catch (Exception error)
            {
                TELREVEX.AjouteDebug("opentimeBlockWindow error:" + error.Message);
                wtimeBlockWindow = null;
            }

        }


        /// <summary>
        /// Same floating toggle for the active user panel. It reads and clamps the same slots 18,
        /// 19, 14 and 15 as opentimeBlockWindow, so both panels open at the same size and position.
        /// </summary>
        public void openuserActiveWindow()
        {
            try
            {
                if (wuserActiveWindow == null)
                {
                    wuserActiveWindow = new userActiveWindow();

                    if (TELREVEX.userOptions.bufVX[18] < 420) TELREVEX.userOptions.bufVX[18] = (420);
                    if (TELREVEX.userOptions.bufVX[19] < 200) TELREVEX.userOptions.bufVX[19] = (200);

                    FloatGroup floatGroup = new FloatGroup
                    {
                        FloatSize = new Size((TELREVEX.userOptions.bufVX[18]), (TELREVEX.userOptions.bufVX[19])),
                        FloatLocation = new Point((TELREVEX.userOptions.bufVX[14]), (TELREVEX.userOptions.bufVX[15])),
                    };

                    floatGroup.Items.Add(wuserActiveWindow);

                    W1.DemoDockContainer.FloatGroups.Add(floatGroup);


                }
                else
                {
                    if ((W1.DemoDockContainer.ClosedPanels != null)
                        && (W1.DemoDockContainer.ClosedPanels.Count > 0)
                        && (W1.DemoDockContainer.ClosedPanels.Contains(wuserActiveWindow)))
                    {
                        W1.DemoDockContainer.DockController.Restore(wuserActiveWindow);
                        W1.DemoDockContainer.DockController.Activate(wuserActiveWindow);
                    }
                    else
                    {
                        W1.DemoDockContainer.DockController.Close(wuserActiveWindow);
                        wuserActiveWindow = null;

                    }
                }
            }
            catch (Exception error)
            {
                TELREVEX.AjouteDebug("openuserActiveWindow error:" + error.Message);
                wuserActiveWindow = null;
            }

        }

        /// <summary>
        /// Opens the RTF editor as a separate non-modal window through Show, not as a docked panel.
        /// The one instance is reused, and every call passes filename and mode to affiche, whether
        /// the window was just created or already open.
        /// </summary>
        public void opentimemyRTFEditor(string filename, int mode)
        {
            try
            {

                if (wmyRTFWindow == null)
                {
                    wmyRTFWindow = new myRTFWindow();
                    wmyRTFWindow.Show();
                }
                if (wmyRTFWindow != null)
                {
                    wmyRTFWindow.affiche(filename, mode);
                }
            }
            catch (Exception error)
            {
                TELREVEX.AjouteDebug("openmyRTFEditor error:" + error.Message);
                wmyRTFWindow = null;
            }
        }


        /// <summary>
        /// Toggles the scheduler document panel and keeps W1.MyScheduler pointing at its scheduler
        /// control while the panel exists. When mode is 1, W1.updateGrille(1, true, 1) runs each
        /// time the panel is created, restored or activated with force; any other mode skips it.
        /// </summary>
        public void openschedulerWindow(int mode, bool force)
        {
            try
            {
                if (wschedulerWindow == null)
                {
                    wschedulerWindow = new schedulerWindow();
                    W1.documentContainer.Add(wschedulerWindow);
                    W1.DemoDockContainer.DockController.Activate(wschedulerWindow);
                    // W1.MyScheduler is set right after creation so that code using it sees this
                    // window's MyScheduler from then on.
                    W1.MyScheduler = wschedulerWindow.MyScheduler;
                    
                    if (mode == 1)
                    {
                        W1.updateGrille(1, true, 1);
                    }
                }
                else
                {
                    if ((W1.DemoDockContainer.ClosedPanels != null)
                        && (W1.DemoDockContainer.ClosedPanels.Count > 0)
                        && (W1.DemoDockContainer.ClosedPanels.Contains(wschedulerWindow)))
                    {
                        W1.DemoDockContainer.DockController.Restore(wschedulerWindow);
                        W1.DemoDockContainer.DockController.Activate(wschedulerWindow);
                        if (mode == 1)
                        {
                            W1.updateGrille(1, true, 1);
                        }
                    }
                    else
                    {
                        // Closing clears W1.MyScheduler before the panel is closed and its field
                        // nulled, so no reference to the closed scheduler is kept. With force
                        // true, the open panel is activated instead of closed.
                        if (force == false)
                        {
                            W1.MyScheduler = null;
                            W1.DemoDockContainer.DockController.Close(wschedulerWindow);
                            wschedulerWindow = null;
                        }
                        else
                        {
                            W1.DemoDockContainer.DockController.Activate(wschedulerWindow);
                            if (mode == 1)
                            {
                                W1.updateGrille(1, true, 1);
                            }
                        }
                    }
                }
            }
            catch (Exception error)
            {
                TELREVEX.AjouteDebug("openschedulerWindow error:" + error.Message);
                // Both references are cleared after a failure so that W1.MyScheduler and
                // wschedulerWindow never point at a panel that is not tracked.
                W1.MyScheduler = null;
                wschedulerWindow = null;
            }
        }

        /// <summary>
        /// Only makes the DockTLH and DocTL2 containers visible; it creates and adds nothing.
        /// </summary>
        public void openContainerForScheduleLevel()
        {
            try
            {

            W1.DockTLH.Visibility = Visibility.Visible;
            W1.DocTL2.Visibility = Visibility.Visible;
                            }
            catch (Exception error)
            {
                TELREVEX.AjouteDebug("openContainerForScheduleLevel error:" + error.Message);
            }
        }
        /// <summary>
        /// Toggles the database container panel inside DocTL2. The containers are made visible
        /// before the new panel is added, so the panel is added to a visible group.
        /// </summary>
        public void openContainerForDatabase()
        {
            try
            {
                if (wContainerForDatabase == null)
                {
                    wContainerForDatabase = new ContainerForDatabase();

                    W1.DockTLH.Visibility = Visibility.Visible;
                    W1.DocTL2.Visibility = Visibility.Visible;
                    
                    W1.DocTL2.Add(wContainerForDatabase);
                    // Clearing the grid detaches its children. If W1.myLoadOnDemand4 is among
                    // them, this must happen first, because WPF throws when an element that still
                    // has a parent is assigned as another element's Content.
                    W1.gridForMyLoadOnDemand4.Children.Clear();
                    wContainerForDatabase.Content = W1.myLoadOnDemand4;
                }
                else
                {
                    if ((W1.DemoDockContainer.ClosedPanels != null)
                        && (W1.DemoDockContainer.ClosedPanels.Count > 0)
                        && (W1.DemoDockContainer.ClosedPanels.Contains(wContainerForDatabase)))
                    {
                        W1.DemoDockContainer.DockController.Restore(wContainerForDatabase);
                        W1.DemoDockContainer.DockController.Activate(wContainerForDatabase);
                    }
                    else
                    {
                        W1.DemoDockContainer.DockController.Close(wContainerForDatabase);
                        wContainerForDatabase = null;

                    }
                }
            }
            catch (Exception error)
            {
                TELREVEX.AjouteDebug("openContainerForDatabase error:" + error.Message);
                wContainerForDatabase = null;
            }

        }

        /// <summary>
        /// Same pattern as openContainerForDatabase: it moves W1.myScheduleGroupsControl out of
        /// tabProperties4Grid and makes it the content of a ContainerForGroups panel in DocTL2.
        /// </summary>
        public void openContainerForGroups()
        {
            try
            {
                if (wContainerForGroups == null)
                {
                    wContainerForGroups = new ContainerForGroups();

                    W1.DockTLH.Visibility = Visibility.Visible;
                    W1.DocTL2.Visibility = Visibility.Visible;
                    
                    W1.DocTL2.Add(wContainerForGroups);
                    // As with the database container, the grid is emptied before the control
                    // becomes Content, so the control is not attached to two parents at once.
                    W1.tabProperties4Grid.Children.Clear();
                    wContainerForGroups.Content = W1.myScheduleGroupsControl;

                }
                else
                {
                    if ((W1.DemoDockContainer.ClosedPanels != null)
                        && (W1.DemoDockContainer.ClosedPanels.Count > 0)
                        && (W1.DemoDockContainer.ClosedPanels.Contains(wContainerForGroups)))
                    {
                        W1.DemoDockContainer.DockController.Restore(wContainerForGroups);
                        W1.DemoDockContainer.DockController.Activate(wContainerForGroups);
                    }
                    else
                    {
                        W1.DemoDockContainer.DockController.Close(wContainerForGroups);
                        wContainerForGroups = null;

                    }
                }
            }
            catch (Exception error)
            {
                TELREVEX.AjouteDebug("openContainerForGroups error:" + error.Message);
                wContainerForGroups = null;
            }

        }


        /// <summary>
        /// Toggles the search panel. It is added straight into DocTL2, which is made visible first,
        /// so it opens docked in that group rather than floating.
        /// </summary>
        public void openSearchWindow()
        {
            try
            {
                if (wSearchWindow1 == null)
                {

                    W1.DockTLH.Visibility = Visibility.Visible;
                    W1.DocTL2.Visibility = Visibility.Visible;
                    
                    wSearchWindow1 = new searchWindow1();
                    Rect floatBounds = new Rect(0, 0, (1024), (768));
                    W1.DocTL2.Add(wSearchWindow1);
                }
                else
                {
                    if ((W1.DemoDockContainer.ClosedPanels != null)
                        && (W1.DemoDockContainer.ClosedPanels.Count > 0)
                        && (W1.DemoDockContainer.ClosedPanels.Contains(wSearchWindow1)))
                    {
                        W1.DemoDockContainer.DockController.Restore(wSearchWindow1);
                        W1.DemoDockContainer.DockController.Activate(wSearchWindow1);
                    }
                    else
                    {
                        W1.DemoDockContainer.DockController.Close(wSearchWindow1);
                        wSearchWindow1 = null;

                    }
                }
            }
            catch (Exception error)
            {
                TELREVEX.AjouteDebug("openSearchWindow error:" + error.Message);
                wSearchWindow = null;
            }

        }

        /// <summary>
        /// Creates the properties panel in DocTL1 once. There is no restore or close branch, so
        /// after the field is set every further call does nothing, even if the user has closed the
        /// panel.
        /// </summary>
        public void openParameters()
        {
            try
            {
                if (wTELREVEXProperties == null)
                {

                    W1.DockTLH.Visibility = Visibility.Visible;
                    W1.DocTL1.Visibility = Visibility.Visible;
                    
                    wTELREVEXProperties = new TELREVEXProperties();
                    W1.DocTL1.Add(wTELREVEXProperties);
                }
            }
            catch (Exception error)
            {
                TELREVEX.AjouteDebug("openParameters error:" + error.Message);
                wTELREVEXProperties = null;
            }

        }

        /// <summary>
        /// Toggles the IDParameters document panel. The selected argument decides whether it is
        /// activated on creation or restore; when it is false, the panel is added or restored
        /// without taking focus.
        /// </summary>
        public void openFullInfos(bool selected)
        {
            try
            {
                if (wIDParametersWindow == null)
                {
                    wIDParametersWindow = new IDParametersWindow();
                    W1.documentContainer.Add(wIDParametersWindow);
                    if (selected)
                    {
                        W1.DemoDockContainer.DockController.Activate(wIDParametersWindow);
                    }
                }
                else
                {
                    if ((W1.DemoDockContainer.ClosedPanels != null)
                        && (W1.DemoDockContainer.ClosedPanels.Count > 0)
                        && (W1.DemoDockContainer.ClosedPanels.Contains(wIDParametersWindow)))
                    {
                        W1.DemoDockContainer.DockController.Restore(wIDParametersWindow);
                        if (selected)
                        {
                            W1.DemoDockContainer.DockController.Activate(wIDParametersWindow);
                        }
                    }
                    else
                    {
                        W1.DemoDockContainer.DockController.Close(wIDParametersWindow);
                        wIDParametersWindow = null;

                    }
                }
            }
            catch (Exception error)
            {
                TELREVEX.AjouteDebug("openIDParametersWindow error:" + error.Message);
                wIDParametersWindow = null;
            }

        }


        /// <summary>
        /// Toggles the everyWhere document panel. When selected is true, it also switches the
        /// ribbon to mode 5, which selects the everyWhere tab.
        /// </summary>
        public void openeveryWhereWindow(bool selected)
        {
            try
            {
                if (weveryWhereWindow == null)
                {
                    weveryWhereWindow = new everyWhereWindow();
                    W1.documentContainer.Add(weveryWhereWindow);
                    if (selected)
                    {
                        W1.DemoDockContainer.DockController.Activate(weveryWhereWindow);
                        showMenu(5);
                    }


                    // Exactly one of the two ribbon tabs is hidden per call. If bit 0x1 of flag is
                    // set or rights[41] is nonzero, everyWhereRibbonTabGerer2 is hidden; otherwise
                    // everyWhereRibbonTabGerer is hidden. For example, flag 3 has bit 0x1 set, so
                    // Gerer2 is hidden. With a null user, neither tab is changed.
                    if (myTELREVEXUser != null)
                    {
                        if (((myTELREVEXUser.flag & 0x1) == 0x1) || (myTELREVEXUser.R.rights[41] != 0))
                            W1.everyWhereRibbonTabGerer2.IsVisible = false;
                        else
                            W1.everyWhereRibbonTabGerer.IsVisible = false;
                    }

                }
                else
                {
                    if ((W1.DemoDockContainer.ClosedPanels != null)
                        && (W1.DemoDockContainer.ClosedPanels.Count > 0)
                        && (W1.DemoDockContainer.ClosedPanels.Contains(weveryWhereWindow)))
                    {
                        // The same visibility rule is applied again before a closed panel is
                        // restored, so it also holds for a panel reopened later.
                        if (myTELREVEXUser != null)
                        {
                            if (((myTELREVEXUser.flag & 0x1) == 0x1) || (myTELREVEXUser.R.rights[41] != 0))
                                W1.everyWhereRibbonTabGerer2.IsVisible = false;
                            else
                                W1.everyWhereRibbonTabGerer.IsVisible = false;
                        }
                        W1.DemoDockContainer.DockController.Restore(weveryWhereWindow);
                        if (selected)
                        {
                            // On restore, showMenu(5) runs before Activate, which is the reverse
                            // of the order used on creation.
                            showMenu(5);
                            W1.DemoDockContainer.DockController.Activate(weveryWhereWindow);
                        }
                    }
                    else
                    {
                        // Before the panel is closed, the ribbon is switched back to mode 0, which
                        // selects W1.MenuPrincipal, so it does not stay on the tab of a closed
                        // panel.
                        showMenu(0);
                        W1.DemoDockContainer.DockController.Close(weveryWhereWindow);
                        weveryWhereWindow = null;

                    }
                }
            }
            catch (Exception error)
            {
                TELREVEX.AjouteDebug("openeveryWhereWindow error:" + error.Message);
                weveryWhereWindow = null;
            }

        }

        /// <summary>
        /// Same toggle as openFullInfos, for the job encode panel: selected only controls whether
        /// the panel is activated when it is created or restored.
        /// </summary>
        public void openeveryJobEncodeWindow(bool selected)
        {
            try
            {
                if (wjobEncodeWindow == null)
                {
                    wjobEncodeWindow = new jobEncodeWindow();
                    W1.documentContainer.Add(wjobEncodeWindow);
                    if (selected)
                    {
                        W1.DemoDockContainer.DockController.Activate(wjobEncodeWindow);
                    }
                }
                else
                {
                    if ((W1.DemoDockContainer.ClosedPanels != null)
                        && (W1.DemoDockContainer.ClosedPanels.Count > 0)
                        && (W1.DemoDockContainer.ClosedPanels.Contains(wjobEncodeWindow)))
                    {
                        W1.DemoDockContainer.DockController.Restore(wjobEncodeWindow);
                        if (selected)
                        {
                            W1.DemoDockContainer.DockController.Activate(wjobEncodeWindow);
                        }
                    }
                    else
                    {
                        W1.DemoDockContainer.DockController.Close(wjobEncodeWindow);
                        wjobEncodeWindow = null;

                    }
                }
            }
            catch (Exception error)
            {
                TELREVEX.AjouteDebug("openjobEncodeWindow error:" + error.Message);
                wjobEncodeWindow = null;
            }

        }
    }
}
