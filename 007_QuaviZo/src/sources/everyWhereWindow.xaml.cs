/*
 * Docking layout panel holding a data grid, with fields for selection lists and display options.
 * Its constructor sets up state, then uses the application object to toggle ribbon controls on the
 * main window W1. Which controls change depends on the current user's flag bit and rights, whether
 * this instance is the server, and the configured base type.
 */
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Printing;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace QuaviZo.sources {
    /// <summary>
    /// Logique d'interaction pour everyWhereWindow.xaml
    /// </summary>
    public partial class everyWhereWindow : DevExpress.Xpf.Docking.LayoutPanel {
        public App myApp = null;
        public myBool SEMode { get; set; }
        public int entrain = 0;
        public int connected = 0;
        public string errorC = null;
        public List<everyWhereDatas> myList = null;
        private List<everyWhereDatas> evSel = null;
        private everyWhereDatas evSelSeul = null;
        private List<int> idSel = null;
        private bool firstTime = true;
        public everyWhereColumnsParameters defaultParams = null;
        public bool afficheTousLesPlayers = false;
        public bool onlyAndroid = false;
        public bool specialEVSel = false;
        public string specialEVSelName = "";
        public bool doNotEVSel = false;
        public bool canSelect = false;

        public everyWhereWindow() {

            SEMode = new myBool();
            canSelect = false;
            myApp = Application.Current as App;

            InitializeComponent();

            // Ribbon changes run only when W1 exists; otherwise only the grid font and firstTime
            // are set.
            if (myApp.W1 != null) {
                if (myApp.myTELREVEXUser != null) {
                    // A user with bit 1 of flag set, or a nonzero rights entry at index 41, loses
                    // the second management tab; any other user loses the first.
                    if ((myApp.myTELREVEXUser.flag & 1) == 1 || myApp.myTELREVEXUser.R.rights[41] != 0) {
                        myApp.W1.everyWhereRibbonTabGerer2.IsVisible = false;
                    } else {
                        myApp.W1.everyWhereRibbonTabGerer.IsVisible = false;
                    }
                }
                // Only the server shows a base-type button: typeBase 2 reveals bbtEVW56, 1 reveals
                // bbtEVW55, and other values reveal neither.
                if (myApp.jeSuisLeServeur()) {
                    if (myApp.myTELREVEXOptions.typeBase == 2) {
                        myApp.W1.bbtEVW56.IsVisible = true;
                    }
                    if (myApp.myTELREVEXOptions.typeBase == 1) {
                        myApp.W1.bbtEVW55.IsVisible = true;
                    }
                }
                // With no logged-in user, or in master admin mode, both buttons are shown.
                if (myApp.myTELREVEXUser == null || myApp.masterAdmin) {
                    myApp.W1.bbtEVW57.IsVisible = true;
                    myApp.W1.bbtEVW58.IsVisible = true;
                }
            }

            dataGrid1.FontSize = 11;
            firstTime = true;
        }
    }
}
