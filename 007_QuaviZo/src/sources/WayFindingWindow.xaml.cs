/*
 * Edits a wayfinding map held in myTVTWayF. A background picture and a half-transparent mask are
 * layered on a canvas, and typed markers can be placed, dragged, and routed between. loadWayF
 * parses the XML, initInterface rebuilds the canvas and the path-finding scenario from the mask
 * bitmap, and redrawPictos adds one image per stored point. The mouse handlers then act on three
 * shared mode fields: modeObjet places markers, modeMove drags a marker, and modeWay searches
 * routes. While a route search is active, each pointer move runs the pathfinder over the mask and
 * redraws a polyline. Edits set modifs, which saveXML clears. initInterface must have run before
 * any pointer handler, because they all read myTVTWayF, imCursor and the cross-hair lines.
 */
using DevComponents.WpfEditors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using QuaviZo.sources;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Linq.Expressions;
using System.Net;
using System.Drawing;
using YinYang.CodeProject.Projects.SimplePathfinding.PathFinders.Evasion;
using YinYang.CodeProject.Projects.SimplePathfinding.Scenarios.Specialized;
using YinYang.CodeProject.Projects.SimplePathfinding.Scenarios;
using System.Security.Principal;
using YinYang.CodeProject.Projects.SimplePathfinding.PathFinders;
using YinYang.CodeProject.Projects.SimplePathfinding.Extensions;
using YinYang.CodeProject.Projects.SimplePathfinding.Helpers;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using ICSharpCode.SharpZipLib.Zip;
using ImageProcessor.Imaging;
using YinYang.CodeProject.Projects.SimplePathfinding;
using System.Windows.Shapes;

namespace QuaviZo.sources
{
    /// <summary>
    /// Logique d'interaction pour WayFindingWindow.xaml
    /// </summary>
    public partial class WayFindingWindow : DevExpress.Xpf.Docking.LayoutPanel
    {
        public App myApp;
        /// <summary>
        /// Built in initInterface from the mask bitmap and reused by every route search until the
        /// next rebuild.
        /// </summary>
        private BasePathScenario activeScenario;
        private BasePathfinder activePathFinder;
        /// <summary>
        /// The route currently drawn on the canvas. It is removed whenever a search redraws it, a
        /// mode button is pressed, or a marker is picked for moving.
        /// </summary>
        private System.Windows.Shapes.Polyline myPolyline;
        private System.Windows.Shapes.Polyline _line;
        /// <summary>
        /// Horizontal and vertical halves of the orange cross-hair that follows the pointer in
        /// myCanvas_PreviewMouseMove.
        /// </summary>
        private Line _crossX;
        private Line _crossY;

        public TVTWayF myTVTWayF;
        /// <summary>
        /// Filled by DrawPath with the points of the last path found, or set to null when no path
        /// exists. effectueRecherche reads it to build the polyline.
        /// </summary>
        public List<System.Drawing.Point> myPoints = null;
        public WayFindingWindow()
        {
            myApp = System.Windows.Application.Current as App;
            // DataContext is set before InitializeComponent so that bindings in the markup resolve
            // to this panel as they are created.
            DataContext = this;
            this.InitializeComponent();
            AllowDrop = true;
        }
        public void clearAll()
        {
            System.Windows.MessageBox.Show("must clearAll");
        }

        private void onLoaded(object sender, RoutedEventArgs e)
        {
        }
        private void onClosed(object sender, EventArgs e)
        {
            // Clears the application's reference so it no longer points at a closed panel.
            myApp.wWayFindingWindow = null;
        }

        private void Page_UnLoaded(object sender, RoutedEventArgs e)
        {
            myApp.TVT.AjouteDebug("Page_UnLoaded");
            // Releases the GDI+ mask bitmap held for path searches.
            if (bmask != null)
                bmask.Dispose();
            bmask = null;
        }
        private bool doNotUpdate = true;
        public string filename = "";
        public int ID = 0;
        /// <summary>
        /// Set by any marker placement or move. loadWayF checks it to offer a save before replacing
        /// the document, and saveXML resets it.
        /// </summary>
        public bool modifs = false;
        public bool ready = false;
        /// <summary>
        /// Rebuilds everything shown from myTVTWayF: it clears the canvas and all modes, reloads
        /// both pictures, recreates the pathfinder and scenario, and adds the cursor, line and
        /// cross-hair shapes. Markers are not drawn here; callers follow with redrawPictos.
        /// </summary>
        public void initInterface()
        {
            modeMove = 0;
            modeWay = 0;
            myCanvas.Children.Clear();

            if (bmask != null)
                bmask.Dispose();
            bmask = null;
            myPolyline = null;
            // This local variable hides the field of the same name, so the document's save path is
            // not touched by the picture paths built here.
            string filename = myApp.TVT.VideosDir + "\\" + myTVTWayF.bitmapFilename;
            BitmapImage bi;
            BitmapImage bmSrc = myApp.getBitmapImage(filename);
            filename = myApp.TVT.VideosDir + "\\" + myTVTWayF.maskFilename;
            // The mask file is read twice: as a Bitmap for the blocking tests of the path search,
            // and as a BitmapImage for display.
            bmask = getImageFromURL(filename);

            BitmapImage bmSrc2 = myApp.getBitmapImage(filename);


            activePathFinder = new EvasionPathfinder();
            activeScenario = new ImageFileScenario(bmask.Width, bmask.Height);
            // The scenario is prepared from the mask with the option fields declared further down.
            activeScenario.CreateDefaultImage(bmask, methodType, generateNew, minimizeHollowAreas, updateDistanceMap, showDistanceMap);

            myCanvas.Width = myTVTWayF.Width;
            myCanvas.Height = myTVTWayF.Height;
            System.Windows.Controls.Image imi = new System.Windows.Controls.Image();
            imi.Source = bmSrc;
            imi.Width = myTVTWayF.Width;
            imi.Height = myTVTWayF.Height;
            System.Windows.Controls.Canvas.SetLeft(imi, 0);
            System.Windows.Controls.Canvas.SetTop(imi, 0);
            // Each insert goes to index 0. The background ends at index 1 and the mask, inserted
            // next, at index 0, so the mask is drawn first and the background over it.
            myCanvas.Children.Insert(0, imi);
            myCanvas.Width = myTVTWayF.Width;
            myCanvas.Height = myTVTWayF.Height;

            imi = new System.Windows.Controls.Image();
            imi.Source = bmSrc2;
            imi.Width = myTVTWayF.Width;
            imi.Height = myTVTWayF.Height;
            imi.Opacity = 0.5;
            System.Windows.Controls.Canvas.SetLeft(imi, 0);
            System.Windows.Controls.Canvas.SetTop(imi, 0);
            myCanvas.Children.Insert(0, imi);


            imCursor = new System.Windows.Controls.Image();
            // Définir la taille de l'image
            imCursor.Width = myTVTWayF.sizePointX;  // Largeur de l'image en pixels
            imCursor.Height = myTVTWayF.sizePointY; // Hauteur de l'image en pixels
            // cachée au début
            imCursor.Visibility = Visibility.Hidden;
            // Index 2 puts the cursor right after the two pictures. Markers later inserted at
            // index 2 land between the pictures and this cursor.
            myCanvas.Children.Insert(2, imCursor);


            // Toolbar pictures are read from the QuaviZo\Images1 folder under
            // BraraLinLocalDirectory.
            string dir1 = myApp.TVT.BraraLinLocalDirectory + "\\QuaviZo\\Images1\\";
            filename = dir1 + "selection.png";
            bi = myApp.getBitmapImage(filename);
            picto0.Source = bi;
            filename = dir1 + "find.png";
            bi = myApp.getBitmapImage(filename);
            pictof.Source = bi;
            filename = dir1 + "Destination.png";
            bi = myApp.getBitmapImage(filename);
            // The order of these Adds fixes which picture each marker type gets. Type n uses
            // pictos[n - 1], so 1 is Destination and 7 is Emergency, matching picto1 to picto7 and
            // metMode(1..7).
            myTVTWayF.pictos.Add(bi);
            picto1.Source = bi;
            filename = dir1 + "Kiosk.png";
            bi = myApp.getBitmapImage(filename);
            myTVTWayF.pictos.Add(bi);
            picto2.Source = bi;
            filename = dir1 + "Door Entry.png";
            bi = myApp.getBitmapImage(filename);
            myTVTWayF.pictos.Add(bi);
            picto3.Source = bi;
            filename = dir1 + "Stairs.png";
            bi = myApp.getBitmapImage(filename);
            myTVTWayF.pictos.Add(bi);
            picto4.Source = bi;
            filename = dir1 + "Elevator.png";
            bi = myApp.getBitmapImage(filename);
            myTVTWayF.pictos.Add(bi);
            picto5.Source = bi;
            filename = dir1 + "WC.png";
            bi = myApp.getBitmapImage(filename);
            myTVTWayF.pictos.Add(bi);
            picto6.Source = bi;
            filename = dir1 + "Emergency.png";
            bi = myApp.getBitmapImage(filename);
            myTVTWayF.pictos.Add(bi);
            picto7.Source = bi;

            _line = new System.Windows.Shapes.Polyline();
            _line.Stroke = System.Windows.Media.Brushes.Orange;

            _crossX = new Line();
            _crossY = new Line();

            // Vous pouvez définir les propriétés des lignes ici
            _crossX.Stroke = System.Windows.Media.Brushes.Orange;
            _crossY.Stroke = System.Windows.Media.Brushes.Orange;
            _crossX.StrokeThickness = 1;
            _crossY.StrokeThickness = 1;
            // These shapes are added after every inserted image, so they are drawn above the
            // pictures and markers.
            myCanvas.Children.Add(_line);
            myCanvas.Children.Add(_crossX);
            myCanvas.Children.Add(_crossY);

            ready = true;


        }
        /// <summary>
        /// Replaces the edited document with the one parsed from xml. Unsaved changes are first
        /// offered for saving. If parsing returns null, the method stops before the interface is
        /// rebuilt.
        /// </summary>
        public void loadWayF(int id, string name, string xml)
        {
            if (modifs == true)
            {
                MessageBoxResult rs = myApp.TVTMessageBox(myApp.TVT.getMessage(1617), myApp.TVT.getMessage(17), 0);
                if (rs == MessageBoxResult.Yes)
                {
                    saveXML();
                }
            }

            ID = id;
            filename = "";

            TVTWayF loaded = new TVTWayF();
            // loadFromString returns the new document rather than filling the instance it is
            // called on, so its result is what is kept.
            loaded = loaded.loadFromString(xml);
            if (loaded == null) return;
            myTVTWayF = loaded;
            filename = name;
            initInterface();
            redrawPictos();
            modifs = false;
        }

        /// <summary>
        /// Creates a fresh image for each stored point and replaces any image already held in im.
        /// It relies on initInterface having cleared the canvas first, or old marker images would
        /// stay.
        /// </summary>
        public void redrawPictos()
        {
            if (myTVTWayF != null && myTVTWayF.pointWS != null && myTVTWayF.pointWS.Count > 0)
            {
                for (int i = 0; i < myTVTWayF.pointWS.Count; i++)
                {
                    pointW cm = myTVTWayF.pointWS[i];
                    cm.im = new System.Windows.Controls.Image();
                    cm.im.Source = myTVTWayF.pictos[cm.type - 1];
                    // The image is centred on dx, dy. With sizePointX 32 and dx 100, its left edge
                    // is at 84.
                    System.Windows.Controls.Canvas.SetLeft(cm.im, cm.dx - myTVTWayF.sizePointX / 2);
                    System.Windows.Controls.Canvas.SetTop(cm.im, cm.dy - myTVTWayF.sizePointY / 2);
                    cm.im.Width = myTVTWayF.sizePointX;
                    cm.im.Height = myTVTWayF.sizePointY;
                    // Index 2 keeps markers above both pictures and below the cursor and the
                    // lines.
                    myCanvas.Children.Insert(2, cm.im);
                }
            }
        }
        /// <summary>
        /// Serializes the whole document and writes it to the current filename through the
        /// application.
        /// </summary>
        public void saveXML()
        {
            string good = myTVTWayF.saveMyXMLToString();
            myApp.saveFile(filename, 0, good, 1);
            modifs = false;
        }

        /// <summary>
        /// Saves under a new name as a new media item. The target level comes from the selected
        /// item when there is one, or otherwise from the starting level. It must pass the
        /// authorization check, and if its dirType is 0 its own level is used instead. A level of 0
        /// at either check cancels the save.
        /// </summary>
        public void saveAsXML()
        {
            int level = myApp.getStartingLevel(5);
            if (myApp.W1.myLoadOnDemand4.selMediaItems != 0)
            {
                level = myApp.W1.myLoadOnDemand4.selMediaItems;
            }
            if (level == 0) return;
            if (!myApp.autoriseMediaItems(myApp.mil[level], true)) return;
            if (myApp.mil[level].dirType == 0)
            {
                level = myApp.mil[level].level;
            }
            if (level == 0) return;

            string dir;
            // dir only feeds the prompt text here. Level 0, or an empty full name, shows
            // misc\Databases.
            if (myApp.mil[level].level == 0)
            {
                dir = @"misc\Databases";
            }
            else
            {
                dir = myApp.getFullName(level, true, true);
                if (dir is null || dir == "")
                {
                    dir = @"misc\Databases";
                }
            }
            string filename = "NewDatabase";
            // The prompt is pre-filled with the current file's base name, or NewDatabase for a
            // document never saved.
            if (this.filename != "") filename = System.IO.Path.GetFileNameWithoutExtension(this.filename);
            AskOneString win = new AskOneString(myApp.TVT.getMessage(1619) + dir, myApp.TVT.getMessage(1620), filename);
            win.Owner = System.Windows.Application.Current.MainWindow;
            win.ShowDialog();
            // com == 1 means the dialog was confirmed. Any other value leaves everything
            // unchanged.
            if (win.com == 1)
            {
                dir = win.res;
                // The substring test means "plan" becomes "plan.xml", while "plan.xml" and
                // "plan.xml.old" are kept as typed.
                if (!dir.Contains(".xml"))
                {
                    dir += ".xml";
                }
                // An existing name at this level only shows a message. Nothing is created or
                // written.
                if (myApp.chercheSiNomExisteDeja(level, 5, dir))
                {
                    System.Windows.MessageBox.Show(myApp.TVT.getMessage(1627));
                }
                else
                {
                    // A returned ID of 0 means no item was created, so nothing is saved.
                    ID = myApp.createMediaItems(level, 5, null, dir, 0, true);
                    if (ID != 0)
                    {
                        try
                        {
                            // Failure to select the new item in the list is ignored. The file is
                            // still written below.
                            MediaItems cpm = myApp.mil[ID];
                            myApp.W1.myLoadOnDemand4.myselectItem(cpm);
                        }
                        catch { };

                        this.filename = myApp.getFullName(ID, true, false);
                        saveXML();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the properties dialog on the document. On confirmation, the canvas and markers are
        /// rebuilt, which also drops the current route and resets all modes.
        /// </summary>
        public void Parametres()
        {
            WayProperties wp = new WayProperties(System.IO.Path.GetFileNameWithoutExtension(this.filename), myTVTWayF);
            wp.Owner = System.Windows.Application.Current.MainWindow;
            wp.ShowDialog();
            if (wp.com == 1)
            {
                initInterface();
                redrawPictos();
            }
        }

        #region interface

        [DllImport("user32.dll", EntryPoint = "PostMessage", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// GDI+ copy of the mask read by the scenario's blocking test. It is disposed and replaced
        /// on every rebuild and on unload.
        /// </summary>
        private Bitmap bmask = null;
        /// <summary>
        /// Overwritten from Thickness before each search, so the value 4 applies only until the
        /// first search.
        /// </summary>
        private int objectDiameter = 4;
        private BlockMethodType methodType = BlockMethodType.Precise;
        private bool minimizeHollowAreas = true;
        private bool showDistanceMap = false;
        private bool generateNew = false;
        private bool updateDistanceMap = true;
        /// <summary>
        /// Preview of the marker being placed. It is shown only while modeObjet is non-zero.
        /// </summary>
        public System.Windows.Controls.Image imCursor = null;
        /// <summary>
        /// Marker type 1 to 7 being placed, or 0 when not placing.
        /// </summary>
        public int modeObjet = 0;
        /// <summary>
        /// One more than the index in pointWS of the marker picked for moving, or 0 when none is
        /// picked.
        /// </summary>
        public int modeMove = 0;
        /// <summary>
        /// 0 means no route search, 1 means waiting for the start marker to be clicked, and i + 2
        /// means routes are drawn from marker i.
        /// </summary>
        public int modeWay = 0;
        /// <summary>
        /// Becomes true only once the pointer has left the drag threshold, so a plain click does
        /// not move the marker.
        /// </summary>
        public bool effMove = false;
        /// <summary>
        /// Ends a marker drag. If the drag really started and the pointer is inside the map, the
        /// marker is placed centred on the release point, without the raised offset used during the
        /// drag.
        /// </summary>
        private void myCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (modeMove != 0)
            {
                if (effMove)
                {
                    System.Windows.Point pt = Mouse.GetPosition(myCanvas);
                    int x = (int)pt.X;
                    int y = (int)pt.Y;
                    if (pt.X >= 0 && pt.X < myTVTWayF.Width && pt.Y >= 0 && pt.Y < myTVTWayF.Height)
                    {
                        myTVTWayF.pointWS[modeMove - 1].dx = x;
                        myTVTWayF.pointWS[modeMove - 1].dy = y;
                        System.Windows.Controls.Canvas.SetLeft(myTVTWayF.pointWS[modeMove - 1].im, x - myTVTWayF.sizePointX / 2);
                        System.Windows.Controls.Canvas.SetTop(myTVTWayF.pointWS[modeMove - 1].im, y - myTVTWayF.sizePointY / 2);
                    }
                }
                // The pick always ends here, even when nothing moved.
                modeMove = 0;
            }
        }



        /// <summary>
        /// In placement mode, a click inside the map adds a new point of the current type with its
        /// image. Otherwise, a click on a marker either starts a route from it or picks it for
        /// moving.
        /// </summary>
        private void myCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Point pt = Mouse.GetPosition(myCanvas);
            if (modeObjet != 0)
            {
                if (pt.X >= 0 && pt.X < myTVTWayF.Width && pt.Y >= 0 && pt.Y < myTVTWayF.Height)
                {
                    // on créé le point
                    pointW cm = new pointW();
                    cm.dx = (int)pt.X;
                    cm.dy = (int)pt.Y;
                    cm.type = modeObjet;
                    cm.im = new System.Windows.Controls.Image();
                    cm.im.Source = myTVTWayF.pictos[modeObjet - 1];
                    System.Windows.Controls.Canvas.SetLeft(cm.im, cm.dx - myTVTWayF.sizePointX / 2);
                    System.Windows.Controls.Canvas.SetTop(cm.im, cm.dy - myTVTWayF.sizePointY / 2);
                    cm.im.Width = myTVTWayF.sizePointX;
                    cm.im.Height = myTVTWayF.sizePointY;
                    // pointWS may be null on a document without points, so the list is created at
                    // the first placement.
                    if (myTVTWayF.pointWS == null) myTVTWayF.pointWS = new List<pointW>();
                    myTVTWayF.pointWS.Add(cm);
                    myCanvas.Children.Insert(2, cm.im);
                }
            }
            else
            {
                // A click while a marker is picked only cancels the pick.
                if (modeMove != 0)
                {
                    modeMove = 0;
                }
                else
                {
                    if (myTVTWayF.pointWS != null && myTVTWayF.pointWS.Count > 0)
                    {
                        for (int i = 0; i < myTVTWayF.pointWS.Count; i++)
                        {
                            // Hit box of sizePointX by sizePointY centred on the marker. With size
                            // 32 and dx 100, X from 84 up to 115 hits.
                            int dxi = myTVTWayF.pointWS[i].dx - myTVTWayF.sizePointX / 2;
                            int dyi = myTVTWayF.pointWS[i].dy - myTVTWayF.sizePointY / 2;
                            int dxm = myTVTWayF.sizePointX;
                            int dym = myTVTWayF.sizePointY;
                            if (pt.X >= dxi && pt.X < dxi + dxm && pt.Y >= dyi && pt.Y < dyi + dym)
                            {
                                // In waiting route mode, the clicked marker becomes the start, and
                                // later pointer moves draw routes from it.
                                if (modeWay == 1)
                                {
                                    modeWay = i + 2;
                                }
                                else
                                {
                                    modeWay = 0;
                                    if (myPolyline != null)
                                    {
                                        myCanvas.Children.Remove(myPolyline);
                                        myPolyline = null;
                                    }
                                    // Any other click on a marker stops route mode, picks the
                                    // marker for moving, and opens its properties.
                                    modeMove = i + 1;
                                    effMove = false;
                                    modifs = true;
                                    myApp.openProperties(15, 1, myTVTWayF.pointWS[i], 26);
                                }
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Moves the placement preview, redraws the route when a start marker is set, drags a
        /// picked marker, and moves the cross-hair, in that order, on every pointer move.
        /// </summary>
        private void myCanvas_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            System.Windows.Point pt = Mouse.GetPosition(myCanvas);
            int x = (int)pt.X;
            int y = (int)pt.Y;
            if (modeObjet != 0)
            {
                System.Windows.Controls.Canvas.SetLeft(imCursor, x - myTVTWayF.sizePointX / 2);
                // The preview sits one full height above the centred position. With sizePointY 32
                // and y 200, its top is 152 and its bottom 184, leaving the pointer uncovered.
                System.Windows.Controls.Canvas.SetTop(imCursor, y - myTVTWayF.sizePointY / 2 - myTVTWayF.sizePointY);
                modifs = true;
            }

            if (modeWay > 1)
            {
                bool found = false;
                int x1 = myTVTWayF.pointWS[modeWay - 2].dx;
                int y1 = myTVTWayF.pointWS[modeWay - 2].dy;
                for (int i = 0; i < myTVTWayF.pointWS.Count; i++)
                {
                    int dxi = myTVTWayF.pointWS[i].dx - myTVTWayF.sizePointX / 2;
                    int dyi = myTVTWayF.pointWS[i].dy - myTVTWayF.sizePointY / 2;
                    int dxm = myTVTWayF.sizePointX;
                    int dym = myTVTWayF.sizePointY;
                    // When the pointer is over a marker, the route end snaps to that marker's dx,
                    // dy instead of the raw pointer position.
                    if (pt.X >= dxi && pt.X < dxi + dxm && pt.Y >= dyi && pt.Y < dyi + dym)
                    {
                        x = myTVTWayF.pointWS[i].dx;
                        y = myTVTWayF.pointWS[i].dy;
                        found = true;
                    }
                }
                // found only tells whether the end snapped to a marker. It selects the green or
                // red colour of the route.
                effectueRecherche(x1, y1, x, y, found);
            }

            if (modeMove != 0)
            {
                if (pt.X >= 0 && pt.X < myTVTWayF.Width && pt.Y >= 0 && pt.Y < myTVTWayF.Height)
                {
                    // Both distances must exceed 16. From a marker at (100, 100), the pointer at
                    // (120, 110) does not start a drag, but (120, 120) does.
                    if (!effMove)
                    {
                        int dx = myTVTWayF.pointWS[modeMove - 1].dx - x;
                        if (dx < 0) dx = -dx;
                        int dy = myTVTWayF.pointWS[modeMove - 1].dy - y;
                        if (dy < 0) dy = -dy;
                        if (dx > 16 && dy > 16) effMove = true;
                    }
                    if (effMove)
                    {
                        System.Windows.Controls.Canvas.SetLeft(myTVTWayF.pointWS[modeMove - 1].im, x - myTVTWayF.sizePointX / 2);
                        // While dragging, the image is drawn raised by one height, as the
                        // placement preview is. dx and dy still follow the pointer itself.
                        System.Windows.Controls.Canvas.SetTop(myTVTWayF.pointWS[modeMove - 1].im, y - myTVTWayF.sizePointY / 2 - myTVTWayF.sizePointY);
                        myTVTWayF.pointWS[modeMove - 1].dx = x;
                        myTVTWayF.pointWS[modeMove - 1].dy = y;
                        modifs = true;
                    }
                }
            }
            // Mise à jour des lignes croisées
            _crossX.X1 = 0;
            // ActualWidth and ActualHeight are used so the lines span the canvas as laid out.
            _crossX.X2 = myCanvas.ActualWidth;
            _crossX.Y1 = _crossX.Y2 = pt.Y;

            _crossY.Y1 = 0;
            _crossY.Y2 = myCanvas.ActualHeight;
            _crossY.X1 = _crossY.X2 = pt.X;
        }


        #endregion
        #region Boutons clics

        /// <summary>
        /// Selection button: leaves every mode, hides the preview, and removes the route.
        /// </summary>
        private void picto0_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            modeObjet = 0;
            modeMove = 0;
            modeWay = 0;
            imCursor.Visibility = Visibility.Hidden;
            if (myPolyline != null)
            {
                myCanvas.Children.Remove(myPolyline);
                myPolyline = null;
            }
        }

        /// <summary>
        /// Route button: sets modeWay to 1, so the next marker click chooses the start.
        /// </summary>
        private void pictof_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            modeObjet = 0;
            modeMove = 0;
            modeWay = 1;
            imCursor.Visibility = Visibility.Hidden;
            if (myPolyline != null)
            {
                myCanvas.Children.Remove(myPolyline);
                myPolyline = null;
            }
        }
        /// <summary>
        /// Enters placement mode for marker type mode, which must be 1 to 7 to index pictos, and
        /// shows that picture as the preview.
        /// </summary>
        public void metMode(int mode)
        {
            modeObjet = mode;
            imCursor.Source = myTVTWayF.pictos[mode - 1];
            imCursor.Visibility = Visibility.Visible;
            modeMove = 0;
            modeWay = 0;
            if (myPolyline != null)
            {
                myCanvas.Children.Remove(myPolyline);
                myPolyline = null;
            }

        }

        private void picto1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            metMode(1);
        }

        private void picto2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            metMode(2);
        }

        private void picto3_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            metMode(3);
        }

        private void picto4_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            metMode(4);
        }

        private void picto5_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            metMode(5);
        }

        private void picto6_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            metMode(6);


        }

        private void picto7_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            metMode(7);
        }

        #endregion



        #region Utils

        /// <summary>
        /// Draws a 5 by 5 pixel square centred on point. DrawRectangle paints one pixel past the
        /// given width, so the outline uses 4 to cover the same 5 pixels as the fill.
        /// </summary>
        public static void DrawMarker(System.Drawing.Graphics graphics, System.Drawing.Point point, System.Drawing.Brush color, bool frame = false, bool filled = true)
        {
            int adjustment = filled ? 0 : 1;

            System.Drawing.Rectangle rect = new System.Drawing.Rectangle(point.X - 2, point.Y - 2, 5 - adjustment, 5 - adjustment);
            if (filled)
            {
                graphics.FillRectangle(color, rect);

                if (frame)
                {
                    graphics.DrawRectangle(System.Drawing.Pens.DarkSlateGray, rect);
                }
            }
            else
            {
                graphics.DrawRectangle(new System.Drawing.Pen(color), rect);
            }
        }
        /// <summary>
        /// Runs the pathfinder from start to end, treating as blocked any cell the scenario reports
        /// for an object of objectDiameter on the mask. It stores the points in myPoints and
        /// returns their count, or 0 when no path is found.
        /// </summary>
        protected int DrawPath(Bitmap bmask, BasePathScenario activeScenario, BasePathfinder activePathFinder, System.Drawing.Point start, System.Drawing.Point end, int objectDiameter)
        {
            // start and end are passed by reference together with the bitmap size, so the search
            // uses the values CheckBounds leaves in them.
            BasePathScenario.CheckBounds(ref start, ref end, bmask.Width, bmask.Height);

            bool simplifiedPath = true;
            int dt = 0;

            IReadOnlyCollection<System.Drawing.Point> shortestPath, intermediatePoints;
            StopFunction isObstacleIndicator = (x, y) => activeScenario.IsBlocked(bmask, x, y, objectDiameter);
            // The last argument requests the simplified path. intermediatePoints is not used
            // afterwards.
            bool found = activePathFinder.TryFindPath(start, end, isObstacleIndicator, out shortestPath, out intermediatePoints, simplifiedPath);

            if (found)
            {
                myApp.TVT.AjouteDebug("effectueRecherche found " + shortestPath.Count + " points.");
                myPoints = shortestPath.ToList();

                dt = shortestPath.Count;
            }
            else
            {
                myApp.TVT.AjouteDebug("effectueRecherche nothing found!");
                myPoints = null;
            }
            return dt;
        }

        private void libereRecherche()
        {
            if (bmask != null)
                bmask.Dispose();
        }
        /// <summary>
        /// Searches a route from (x, y) to (dx, dy) and replaces the drawn polyline with the
        /// result. The return value of DrawPath is ignored; myPoints carries the outcome.
        /// </summary>
        private void effectueRecherche(int x, int y, int dx, int dy, bool found)
        {
            System.Drawing.Point start = new System.Drawing.Point(x, y);
            System.Drawing.Point end = new System.Drawing.Point(dx, dy);
            
            objectDiameter = myTVTWayF.Thickness;
            DrawPath(bmask, activeScenario, activePathFinder, start, end, objectDiameter);

            if (myPolyline != null)
            {
                myCanvas.Children.Remove(myPolyline);
            }

            // With no path, the old polyline is only removed and nothing new is drawn.
            if (myPoints != null && myPoints.Count > 0)
            {

                myPolyline = new System.Windows.Shapes.Polyline();
                myPolyline.Name = "myPolyL";
                if (found)
                {
                    myPolyline.Stroke = System.Windows.Media.Brushes.Green;
                }
                else
                {
                    myPolyline.Stroke = System.Windows.Media.Brushes.Red;
                }
                myPolyline.StrokeThickness = 4;
                myPolyline.FillRule = System.Windows.Media.FillRule.EvenOdd;
                System.Windows.Media.PointCollection myPointCollection =
                    new System.Windows.Media.PointCollection();

                // Path points are in mask pixels and are used as canvas coordinates unchanged.
                for (int i = 0; i < myPoints.Count; i++)
                {
                    System.Windows.Point point = new System.Windows.Point(myPoints[i].X, myPoints[i].Y);
                    myPointCollection.Add(point);
                }
                myPolyline.Points = myPointCollection;

                myCanvas.Children.Add(myPolyline);

            }

        }

        /// <summary>
        /// Reads a bitmap through WebRequest. WebRequest.Create also accepts local file paths,
        /// which is how initInterface loads the mask from the videos directory.
        /// </summary>
        public Bitmap getImageFromURL(string sURL)
        {
            WebRequest wrq;
            WebResponse hwrs;
            Bitmap img;

            wrq = WebRequest.Create(sURL);
            wrq.Method = "GET";
            hwrs = wrq.GetResponse();
            img = new Bitmap(hwrs.GetResponseStream());
            hwrs.Close();
            return img;

        }
        #endregion
    }
}
