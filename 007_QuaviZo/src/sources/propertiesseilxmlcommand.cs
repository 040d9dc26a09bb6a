/*
 * Provides a WPF properties page for a command media item, or for a scheduled item (SEItem) that
 * plays one. The page's layout comes from an XML command file. On load it takes the object from
 * myApp.wTVTProperties.objectEcranParam and keeps a serialized snapshot of the media item. It then
 * loads the XML command and shows up to four zones, parsing the SEItem's _condSEI string into the
 * parallel mid/typed arrays and the zone text boxes. Drag and drop, file picking, focus loss and
 * the duration picker all feed maj, which rebuilds _condSEI and the duration and then pushes the
 * SEItem back to the application. myDrop takes 1-based zone numbers, while montreProp and
 * choisirProp take 0-based indexes into the same arrays.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Resources;





namespace QuaviZo.sources
{
  public partial class PropertiesSEILXMLCommand : CustomPage
  {
    
    /// <summary>
    /// Reassigned in the constructor, so both paths end up holding the running App instance.
    /// </summary>
    private App myApp = (App.Current as App);

    /// <summary>
    /// Scheduled item being edited; it stays null when the page was opened on a bare MediaItems,
    /// and then maj and OnlyOnceClick do nothing.
    /// </summary>
    public SEItem sei = null;
    public MediaItems mei = null;
    /// <summary>
    /// Static, so the serialized snapshot outlives this page instance; Page_Loaded resets it before
    /// each new edit.
    /// </summary>
    public static String oldMeiS = "";
    public static String oldTitle = "";
    public MediaItems oldMei = null;

    /// <summary>
    /// Static so the chosen tab is remembered across page instances; it is written only when
    /// modeRun is 1 and restored at the end of Page_Loaded.
    /// </summary>
    private static int selIndex = 0;

    private multiZoneCommand mz;
    private XMLCommand xmlc;

    public MZStartNumber MZNumber { get; set; }
    public timecode duration { get; set; }
    public timecode startTime { get; set; }
    public timecode endTime { get; set; }

    //--------------modeRun = 1 veut dire que l'initialisation de la fenetre est termine, modeRun = 0 elle est en creation et l'on ne doit rien changer, cela pose un probleme pour les tooltip---    
    public int modeRun = 0;
    public string filename = null;



    [DllImport("BraraLinDLL1.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr chercheHandle(string source);

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Per-zone item or group id (index 0 to 3); 0 means the zone holds no referenced object.
    /// </summary>
    int[] mid = new int[4];
    /// <summary>
    /// Per-zone kind. Values 0 and 1 are media item types looked up in myApp.mil, 2 is a group in
    /// myApp.sgl, and 10 means maj stores the zone's text instead of this number.
    /// </summary>
    int[] typed = new int[4];



    /// <summary>
    /// The timecode objects are created before InitializeComponent and DataContext is set to the
    /// page itself, so XAML bindings to MZNumber, duration, startTime and endTime find live
    /// objects.
    /// </summary>
    public PropertiesSEILXMLCommand()
    {
      modeRun = 0;

      MZNumber = new MZStartNumber();
      duration = new timecode();
      startTime = new timecode();
      endTime = new timecode();

      myApp = Application.Current as App;

      mz = new multiZoneCommand();
      xmlc = new XMLCommand();

      InitializeComponent();
      this.DataContext = this;

    }

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
      myApp.getWMainPage(this, EventArgs.Empty);

      // Clears the previous edit's snapshot so nothing from an earlier page instance is carried
      // into this one.
      oldMeiS = "";
      mei = null;
      oldMei = null;
      PropertiesSEILXMLCommand.oldTitle = null;

      duration.myBool = false;
      duration.TC = 0;
      startTime.TC = 0;
      endTime.TC = 0;


      //--------------------prise des informations----------------------------------------

      sei = myApp.wTVTProperties.objectEcranParam as SEItem;

      // Times are in milliseconds (maj multiplies seconds by 1000). For example, startTime 10000
      // with duration 5000 gives endTime 15000.
      if (sei != null)
      {
        // on prend la prgrammation en cours
        startTime.TC = sei.startTime;
        duration.TC = sei.duration;
        endTime.TC = startTime.TC + duration.TC;
        duration.myBool = sei._uneFois;

        // The media item is found by MediaItemID in the mil dictionary.
        mei = myApp.mil[sei.MediaItemID];
      }
      else
      {
        mei = myApp.wTVTProperties.objectEcranParam as MediaItems;
      }

      // Serializing and then deserializing produces an independent copy, so later edits to mei do
      // not alter oldMei.
      if (mei != null)
      {
        // on garde en memoire le mediaitem avant modification pour que si l'utilisateur veuille effacer les changements
        // ils le sont.
        oldMeiS = myApp.TVT.SerializeObject(mei);
        oldMei = new MediaItems();
        oldMei = (MediaItems)myApp.TVT.DeserializeObjectString(oldMeiS, oldMei); // on garde en mémoire le MediaItems
      }


      // debut de l'etablissement des informations a afficher

      clear();

      // Stays true if no command loads; set false once one does, and back to true as soon as any
      // of the first four zones has a TYPE other than 0. The final value is published to myApp at
      // the end.
      bool nepasAfficherLesProprietes = true;


      if (mei != null)
      {
        string fileName;
        Boolean bb = false;
        // The XML command file lives under commands\ and is named after the media item's full
        // name.
        fileName = "commands\\" + myApp.getFullMediaItemName(mei.compteur, mei.name, ref bb, 0, 0, null);

        // loadFromString may return null; the else branch below then hides all four edit buttons.
        xmlc = new XMLCommand().loadFromString(myApp.loadFile(fileName));
        if (xmlc != null)
        {
          if (xmlc.VALUES == null)
          {
            // le fichier xml a ete mal lu, donc aucune valeurs n'est associée
            // on map alors avec des valeurs par défaut les variables locales
            // nous verrons si cette methode est bonne ou pas (je pense que oui)
            // de toutes facons en sortie des zones il y à des conditions grace 
            // aux valeurs par défauts               
            xmlc.VALUES = new XLMCommandPart();
          }

          // num is the zone count declared by the command; only the first four are displayed.
          int num = xmlc.VALUES.num;

          MZNumber.Number = num;


          // Must come after the VALUES fallback above, since cacheBoutons reads xmlc.VALUES.
          cacheBoutons();


          // ceci est un mediaitem
          Boolean multibclip = false;

          // The full name is built a second time here only for display; the ref flag is ignored.
          comCommande.Text = myApp.getFullMediaItemName(mei.compteur, mei.name, ref multibclip, 0, 0, null);
          myDescription.Text = xmlc.NAME;

          nepasAfficherLesProprietes = false;
          if (num > 0)
          {
            Zone1T.Text = xmlc.VALUES.Items[0].NAME;
            if (xmlc.VALUES.Items[0].TYPE != 0) nepasAfficherLesProprietes = true;
          }

          if (num > 1)
          {
            Zone2T.Text = xmlc.VALUES.Items[1].NAME;
            if (xmlc.VALUES.Items[1].TYPE != 0) nepasAfficherLesProprietes = true;
          }

          if (num > 2)
          {
            Zone3T.Text = xmlc.VALUES.Items[2].NAME;
            if (xmlc.VALUES.Items[2].TYPE != 0) nepasAfficherLesProprietes = true;
          }

          if (num > 3)
          {
            Zone4T.Text = xmlc.VALUES.Items[3].NAME;
            if (xmlc.VALUES.Items[3].TYPE != 0) nepasAfficherLesProprietes = true;
          }


          //-------------------pour les seis--------------------------------------------

          if (sei != null)
          {
            // Splits milliseconds into h:m:s for the picker. For example, 3725000 ms gives s 3725,
            // then h 1, m 2, ss 5. The DateTime constructor accepts only hours below 24, so this
            // expects a duration under one day.
            int s = sei.duration / 1000;

            int h = s / 3600;
            int m = (s % 3600) / 60;
            int ss = (s % 60);
            DateTime dt = new DateTime(1901, 1, 1, h, m, ss);

            myDuration.Value = dt;

            // _condSEI has the form maj writes: one "mid,value" segment per zone, each ended by
            // '¤', plus a final '¤'. The cascade peels off segments in order. An empty segment
            // (futurPos 0) leaves that zone untouched, and a last segment with no '¤' is still
            // parsed by the else branches.
            if ((sei._condSEI != null) && (sei._condSEI.Length > 0))
            {
              string condSEI = sei._condSEI;
              string answer;
              string s1 = "";

              int futurPos = condSEI.IndexOf('¤');
              if (futurPos != -1)
              {
                if (futurPos > 0)
                {
                  answer = condSEI.Substring(0, futurPos);

                  // extraitMZRens fills the zone's id, kind and display text from one segment. For
                  // example, "12,0¤¤¤¤¤" sets only zone 1 and leaves zones 2 to 4 empty.
                  myApp.extraitMZRens(answer, ref mid[0], ref typed[0], ref s1);
                  Zone1.Text = s1;
                }

                condSEI = condSEI.Substring(futurPos + 1);

                futurPos = condSEI.IndexOf('¤');
                if (futurPos != -1)
                {
                  if (futurPos > 0)
                  {
                    answer = condSEI.Substring(0, futurPos);

                    myApp.extraitMZRens(answer, ref mid[1], ref typed[1], ref s1);
                    Zone2.Text = s1;
                  }

                  condSEI = condSEI.Substring(futurPos + 1);

                  futurPos = condSEI.IndexOf('¤');
                  if (futurPos != -1)
                  {
                    if (futurPos > 0)
                    {
                      answer = condSEI.Substring(0, futurPos);

                      myApp.extraitMZRens(answer, ref mid[2], ref typed[2], ref s1);

                      Zone3.Text = s1;
                    }

                    condSEI = condSEI.Substring(futurPos + 1);

                    futurPos = condSEI.IndexOf('¤');
                    if (futurPos != -1)
                    {
                      if (futurPos > 0)
                      {
                        answer = condSEI.Substring(0, futurPos);

                        myApp.extraitMZRens(answer, ref mid[3], ref typed[3], ref s1);

                        Zone4.Text = s1;
                      }

                    }
                    else
                    {
                      if (condSEI != "")
                      {
                        myApp.extraitMZRens(condSEI, ref mid[3], ref typed[3], ref s1);

                        Zone4.Text = s1;
                      }
                    }
                  }
                  else
                  {
                    if (condSEI != "")
                    {
                      myApp.extraitMZRens(condSEI, ref mid[2], ref typed[2], ref s1);

                      Zone3.Text = s1;
                    }
                  }
                }
                else
                {
                  if (condSEI != "")
                  {
                    myApp.extraitMZRens(condSEI, ref mid[1], ref typed[1], ref s1);

                    Zone2.Text = s1;
                  }
                }
              }
              else
              {
                if (condSEI != "")
                {
                  myApp.extraitMZRens(condSEI, ref mid[0], ref typed[0], ref s1);

                  Zone1.Text = s1;
                }
              }

            }

          }

          //-------------------------------------------------------------
        }
        else
        {
          // The XML command could not be loaded, so no zone can be edited.
          z1e.Visibility = Visibility.Collapsed;
          z2e.Visibility = Visibility.Collapsed;
          z3e.Visibility = Visibility.Collapsed;
          z4e.Visibility = Visibility.Collapsed;
        }
      }
      else
      {
        // Neither an SEItem nor a MediaItems was passed, so no zone can be edited.
        z1e.Visibility = Visibility.Collapsed;
        z2e.Visibility = Visibility.Collapsed;
        z3e.Visibility = Visibility.Collapsed;
        z4e.Visibility = Visibility.Collapsed;
      }



      // In server mode the edit buttons stay hidden whatever the command declares.
      if (myApp.TVT.modeServer == 1)
      {
        z1e.Visibility = Visibility.Collapsed;
        z2e.Visibility = Visibility.Collapsed;
        z3e.Visibility = Visibility.Collapsed;
        z4e.Visibility = Visibility.Collapsed;
      }

      myApp.nePasAfficherLesProprietes = nepasAfficherLesProprietes;
      // Setting SelectedIndex raises mySelectionChanged while modeRun is still 0, so the stored
      // tab is not overwritten. modeRun becomes 1 only after this.
      myTabControl.SelectedIndex = PropertiesSEILXMLCommand.selIndex;
      modeRun = 1;
    }

    /// <summary>
    /// A zone's edit button is shown only if the zone exists (i &lt; num) and its TYPE is neither 0
    /// nor 1. For example, with num 2 and types [1, 6], only z2e is visible. Duration controls
    /// follow VALUES.DURATION.
    /// </summary>
    private void cacheBoutons()
    {
      Visibility v = Visibility.Collapsed;
      if (xmlc.VALUES.DURATION == true)
        v = Visibility.Visible;
      myDuration.Visibility = v;
      myDurationT.Visibility = v;
      for (int i = 0; i < 4; i++)
      {
        v = Visibility.Collapsed;
        if (i < xmlc.VALUES.num)
        {
          v = Visibility.Visible;
          switch (xmlc.VALUES.Items[i].TYPE)
          {
            case 0:
            case 1: v = Visibility.Collapsed; break;
          }
        }
        switch (i)
        {
          case 0: z1e.Visibility = v; break;
          case 1: z2e.Visibility = v; break;
          case 2: z3e.Visibility = v; break;
          case 3: z4e.Visibility = v; break;

        }
      }

      if (myApp.TVT.modeServer == 1)
      {
        z1e.Visibility = Visibility.Collapsed;
        z2e.Visibility = Visibility.Collapsed;
        z3e.Visibility = Visibility.Collapsed;
        z4e.Visibility = Visibility.Collapsed;
      }
    }


    private void EditClick(object sender, RoutedEventArgs e)
    {

    }
    private void EditZone1(object sender, RoutedEventArgs e)
    {

    }

    private void EditZone2(object sender, RoutedEventArgs e)
    {

    }
    private void EditZone3(object sender, RoutedEventArgs e)
    {

    }
    private void EditZone4(object sender, RoutedEventArgs e)
    {

    }

    /// <summary>
    /// Fresh int arrays are already zero; the loop only restates it. The duration picker is reset
    /// to 00:00:00 on 1901-01-01, the same dummy date Page_Loaded uses.
    /// </summary>
    private void clear()
    {
      mid = new int[4];
      typed = new int[4];
      for (int i = 0; i < 4; i++)
      {
        mid[i] = 0;
        typed[i] = 0;
      }
      comCommande.Text = "";
      Zone1.Text = "";
      Zone2.Text = "";
      Zone3.Text = "";
      Zone4.Text = "";
      myDuration.Value = new DateTime(1901, 1, 1, 0, 0, 0);
    }


    /// <summary>
    /// Rebuilds the SEItem from the page, and runs only when an SEItem is being edited.
    /// </summary>
    private void maj()
    {
      if (sei != null)
      {
        int d = 0;
        // If the picker has no value, .Value throws and d stays 0, so the stored duration becomes
        // 0.
        try
        {
          DateTime dt = myDuration.Value.Value;
          int hh = dt.Hour;
          int mm = dt.Minute;
          int ss = dt.Second;
          d = (hh * 3600) + (mm * 60) + ss;
        }
        catch { }
        // The picker works in seconds and the SEItem in milliseconds. For example, 00:01:30 gives
        // 90 and then 90000.
        sei.duration = d * 1000;
        duration.TC = sei.duration;
        endTime.TC = startTime.TC + duration.TC;



        // Rebuilt from scratch in the format Page_Loaded parses. For example, mid [12,0,0,0],
        // typed [0,10,0,0] and Zone2 "c:\braralin\images\a.png" give
        // "12,0¤0,c:\braralin\images\a.png¤0,0¤0,0¤¤".
        sei._condSEI = "";
        for (int i = 0; i < 4; i++)
        {
          sei._condSEI += mid[i].ToString() + ",";

          if (typed[i] != 10) sei._condSEI += typed[i].ToString();
          else
          {
            switch (i)
            {
              case 0: sei._condSEI += Zone1.Text; break;
              case 1: sei._condSEI += Zone2.Text; break;
              case 2: sei._condSEI += Zone3.Text; break;
              case 3: sei._condSEI += Zone4.Text; break;
            }
          }
          sei._condSEI += "¤";
        }
        sei._condSEI += "¤";

        // faitArgument is called after _condSEI and duration change, before the item is handed to
        // updateSEFromSEItem.
        sei.faitArgument();

        myApp.updateSEFromSEItem(sei);
      }
    }

    /// <summary>
    /// zone is 1-based here. The payload is first read as a serialized string and, failing that, as
    /// a myDragAndDropClass object.
    /// </summary>
    private void myDrop(int zone, DragEventArgs e)
    {

      myDragAndDropClass mda = null;
      if (e.Data.GetDataPresent(DataFormats.Serializable))
      {
        string s = e.Data.GetData(DataFormats.Serializable) as string;
        if (s != null)
        {
          mda = new myDragAndDropClass();
          mda = (myDragAndDropClass)myApp.TVT.DeserializeObjectStringOrNull(s, mda);
        }
      }

      if (mda == null)
      {
        mda = e.Data.GetData(typeof(myDragAndDropClass)) as myDragAndDropClass;
      }

      if (mda != null)
      {
        // Only drag kinds 1 and 10 are handled; any other kind is ignored.
        switch (mda.type)
        {
          case 10:
          case 1:
            myFirstDragObject mdf = mda.mf;
            if (mdf != null)
            {
              // A dragged object needs a type other than -1 and at least one id; only the first id
              // is used.
              if ((mdf.type != -1) && (mdf.id != null) && (mdf.id.Count > 0))
              {
                string s = "";
                Boolean ok = false;
                if (xmlc != null)
                {
                  // The zone's TYPE decides what it accepts. Type 3 takes only a media item whose
                  // mil type is 0, type 4 takes anything, and type 5 takes only groups (mdf.type
                  // 2). Every other TYPE refuses the drop.
                  switch (xmlc.VALUES.Items[zone - 1].TYPE)
                  {
                    case 3:
                      if (mdf.type == 0)
                      {
                        if (myApp.mil[mdf.id[0]].type == 0)
                        {
                          ok = true;
                        }
                      }
                      break;
                    case 4: ok = true; break;
                    case 5:
                      if (mdf.type == 2)
                      {
                        ok = true;
                      }
                      break;
                  }
                }
                if (ok == true)
                {
                  // mid and typed are set before the name check, so a dropped object with an empty
                  // name is recorded without updating the text or calling maj.
                  mid[zone - 1] = mdf.id[0];
                  switch (mdf.type)
                  {
                    case 2:
                      s = myApp.sgl[mdf.id[0]].name;
                      typed[zone - 1] = 2;
                      break;
                    default:
                      s = myApp.mil[mdf.id[0]].name;
                      typed[zone - 1] = myApp.mil[mdf.id[0]].type;
                      break;
                  }
                  // maj runs only when a name is shown, so the SEItem is saved together with the
                  // new zone text.
                  if (s != "")
                  {
                    switch (zone)
                    {
                      case 1: Zone1.Text = s; break;
                      case 2: Zone2.Text = s; break;
                      case 3: Zone3.Text = s; break;
                      case 4: Zone4.Text = s; break;
                    }
                    maj();
                  }
                }
              }
            }
            break;
        }
      }
    }

    private void DropZone1(object sender, DragEventArgs e)
    {
      myDrop(1, e);
    }
    private void DropZone2(object sender, DragEventArgs e)
    {
      myDrop(2, e);
    }
    private void DropZone3(object sender, DragEventArgs e)
    {
      myDrop(3, e);
    }
    private void DropZone4(object sender, DragEventArgs e)
    {
      myDrop(4, e);
    }
    
    /// <summary>
    /// zone is 0-based here. Ctrl+click empties the zone and saves. A plain click opens the
    /// referenced media item's properties or the group; when the zone is empty, the zone TYPE
    /// decides whether the click is marked handled.
    /// </summary>
    private void montreProp(int zone, MouseButtonEventArgs e)
    {
      if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
      {
        mid[zone] = 0;
        typed[zone]=0;
        switch (zone)
        {
          case 0: Zone1.Text = ""; break;
          case 1: Zone2.Text = ""; break;
          case 2: Zone3.Text = ""; break;
          case 3: Zone4.Text = ""; break;
        }
        maj();
        if (e != null) e.Handled = true;
      }
      else
      {
        e.Handled = false;
        if (mid[zone] != 0)
        {
          int k = mid[zone];
          Boolean err = false;
          // Kinds 0 and 1 both open the mil entry but with different openProperties arguments;
          // kind 2 opens a group from sgl. Kind 10 (free text) matches no case, so nothing opens.
          switch (typed[zone])
          {
            case 0:
              if (myApp.mil.ContainsKey(k))
              {
                myApp.nePasAfficherLesProprietes = false;
                MediaItems mf = myApp.mil[k];
                myApp.openProperties(5, 1, mf, 49);
              }
              else
              {
                err = true;
              }
              if (e != null) e.Handled = true;
              break;

            case 1:
              if (myApp.mil.ContainsKey(k))
              {
                myApp.nePasAfficherLesProprietes = false;
                MediaItems mf = myApp.mil[k];
                myApp.openProperties(4, 1, mf, 50);
              }
              else
              {
                err = true;
              }
              if (e != null) e.Handled = true;
              break;

            case 2:
              if (myApp.sgl.ContainsKey(k))
              {
                myApp.montreGroup(k, true);
              }
              else
              {
                err = true;
              }
              if (e != null) e.Handled = true;
              break;
          }
          // The referenced id no longer exists. The user is told, and the id and text are cleared;
          // typed and _condSEI keep their values until the next maj.
          if (err == true)
          {
            myApp.TVTMessageBox(myApp.TVT.getMessage(895));
            mid[zone] = 0;
            switch (zone)
            {
              case 0: Zone1.Text = ""; break;
              case 1: Zone2.Text = ""; break;
              case 2: Zone3.Text = ""; break;
              case 3: Zone4.Text = ""; break;
            }
            e.Handled = true;
          }
        }
        else
        {
          if (xmlc != null)
          {
            // For an empty zone, TYPE 4 leaves the click unhandled so it keeps routing, while
            // types 3 and 5 stop it.
            switch (xmlc.VALUES.Items[zone].TYPE)
            {
              case 3:
                if (e != null) e.Handled = true;
                break;
              case 4:
                if (e != null) e.Handled = false;
                break;
              case 5:
                if (e != null) e.Handled = true;
                break;
            }
          }
        }
      }
    }

    private void zone1Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      montreProp(0, e);
    }

    private void zone2Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      montreProp(1, e);
    }

    private void zone3Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      montreProp(2, e);
    }

    private void zone4Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      montreProp(3, e);
    }


    /// <summary>
    /// Returns the chosen path, or "" if the dialog is cancelled. Server mode uses the
    /// application's server-side chooser; locally, Vista or later gets CommonOpenFileDialog and
    /// older systems get the Win32 OpenFileDialog.
    /// </summary>
    private string choixFichier(string dir)
    {

      string fn = "";
      if (myApp.TVT.modeServer == 1)
      {
        fn = myApp.choixFichierSurServeur(dir, 0, myApp.TVT.getMessage(132), ".*", myApp.TVT.getMessage(113));
      }
      else
      {
        if (myApp.IsWinVistaOrHigher() == true)
        {
          Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog openFileDialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog();
          openFileDialog.AllowNonFileSystemItems = true;
          openFileDialog.EnsureReadOnly = true;
          openFileDialog.DefaultDirectory = dir;
          openFileDialog.InitialDirectory = dir;
          if (openFileDialog.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
          {
            fn = openFileDialog.FileName;
          }
        }
        else
        {
          Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
          dlg.Title = myApp.TVT.getMessage(141);
          dlg.InitialDirectory = dir;

          // Show open file dialog box        
          if (dlg.ShowDialog() == true)
          {
            fn = dlg.FileName;
          }
        }
      }
      return fn;
    }


    /// <summary>
    /// zone is 0-based. A file can be picked only for an empty zone (mid 0); otherwise a message is
    /// shown.
    /// </summary>
    private void choisirProp(int zone)
    {
      if (mid[zone] == 0)
      {
        Boolean ok1 = true;
        Boolean prev = false;
        string bidon = "";
        if (xmlc != null)
        {
          // TYPE 3 zones take dropped media items only, so picking is refused. TYPE 5 allows
          // picking only for a PLAYOLDGROUP command, and then the current text is not used as the
          // start folder. Other TYPEs proceed.
          switch (xmlc.VALUES.Items[zone].TYPE)
          {
            case 3:
              myApp.TVTMessageBox(myApp.TVT.getMessage(694));
              ok1 = false;
              break;
            case 4: break;
            case 5:
              if (xmlc.TYPE == "PLAYOLDGROUP")
              {
                prev = true;
              }
              else
              {
                ok1 = false;
                myApp.TVTMessageBox(myApp.TVT.getMessage(695));
              }
              break;
          }
        }
        if (ok1)
        {
          bidon = "";
          string s2;
          // The zone is marked as free text before the dialog opens, so it stays kind 10 even if
          // the user cancels.
          typed[zone] = 10;
          switch (zone)
          {
            case 0: bidon = Zone1.Text; break;
            case 1: bidon = Zone2.Text; break;
            case 2: bidon = Zone3.Text; break;
            case 3: bidon = Zone4.Text; break;
          }
          switch (xmlc.VALUES.Items[zone].TYPE)
          {
            // The start folder depends on the zone TYPE. In server mode it is relative, and
            // locally it sits under BraraLinDir.
            case 2: if (myApp.TVT.modeServer == 1) s2 = ("backgrounds"); else s2 = (myApp.TVT.BraraLinDir + "\\backgrounds"); break;
            case 5: if (myApp.TVT.modeServer == 1) s2 = ("groups"); else s2 = (myApp.TVT.BraraLinDir + "\\groups"); break;
            case 6: if (myApp.TVT.modeServer == 1) s2 = ("images"); else s2 = (myApp.TVT.BraraLinDir + "\\images"); break;
            case 7: if (myApp.TVT.modeServer == 1) s2 = ("anims"); else s2 = (myApp.TVT.BraraLinDir + "\\anims"); break;
            case 10: if (myApp.TVT.modeServer == 1) s2 = ("misc"); else s2 = (myApp.TVT.BraraLinDir + "\\misc"); break;
            default: if (myApp.TVT.modeServer == 1) s2 = (""); else s2 = (myApp.TVT.BraraLinDir); break;

          }
          string t;
          string bid = bidon;
          // For the PLAYOLDGROUP case the current text is set aside, so the dialog starts in the
          // groups folder; bid lets it be restored if nothing is picked.
          if (prev)
          {
            bidon = "";
          }
          // The type folder is the default start, used when the zone is empty.
          t = s2;
          if ((bidon != null) && (bidon != ""))
          {
            // Stored paths use the fixed prefix c:\braralin. It is mapped back to the real root, or
            // removed in server mode, to find the start folder.
            if (bidon.StartsWith("c:\\braralin", StringComparison.OrdinalIgnoreCase))
            {
              if (myApp.TVT.modeServer == 1)
              {
                t = bidon.Replace("c:\\braralin\\", "");
              }
              else
              {
                t = bidon.Replace("c:\\braralin", myApp.TVT.BraraLinDir);
              }
              // GetDirectoryName drops the file name, so the dialog opens in the folder of the
              // current value.
              t = System.IO.Path.GetDirectoryName(t);
            }
            else
            {
              t = System.IO.Path.GetDirectoryName(bidon);
            }
          }
          // On cancel t is "", so bidon keeps the zone's existing text and maj rewrites the same
          // value.
          t = choixFichier(t);
          if (t != "")
          {
            if (myApp.TVT.modeServer == 1)
            {
              // A TYPE with no folder (default case) is joined directly under c:\braralin\.
              if (s2 == "")
              {
                // Server picks are joined under c:\braralin\ and the type folder. For example,
                // "a.png" with folder "images" gives c:\braralin\images\a.png.
                t = "c:\\braralin\\" + t;
              }
              else
              {
                t = "c:\\braralin\\" + s2 + "\\" + t;
              }

            }
            else
            {
              // A local path under BraraLinDir is rewritten with the c:\braralin prefix. For
              // example, with BraraLinDir D:\TV, D:\TV\images\a.png is stored as
              // c:\braralin\images\a.png.
              if (t.StartsWith(myApp.TVT.BraraLinDir, StringComparison.OrdinalIgnoreCase))
              {
                t = t.Replace(myApp.TVT.BraraLinDir, "c:\\braralin");
              }
            }
            bidon = t;
          }
          if (prev)
          {
            if (bidon == "") bidon = bid;
          }

          switch (zone)
          {
            case 0: Zone1.Text = bidon; break;
            case 1: Zone2.Text = bidon; break;
            case 2: Zone3.Text = bidon; break;
            case 3: Zone4.Text = bidon; break;
          }
          // Saves at once, so the new path reaches _condSEI without waiting for focus loss.
          maj();
        }
      }
      else
      {
        myApp.TVTMessageBox(myApp.TVT.getMessage(693));
      }
    }
    private void Clickz1e(object sender, RoutedEventArgs e)
    {
      choisirProp(0);
    }

    private void Clickz2e(object sender, RoutedEventArgs e)
    {
      choisirProp(1);
    }

    private void Clickz3e(object sender, RoutedEventArgs e)
    {
      choisirProp(2);
    }

    private void Clickz4e(object sender, RoutedEventArgs e)
    {
      choisirProp(3);

    }




    /// <summary>
    /// Ignored while modeRun is 0, which covers selection changes raised during construction and
    /// during Page_Loaded.
    /// </summary>
    private void mySelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (modeRun == 1)
      {
        PropertiesSEILXMLCommand.selIndex = myTabControl.SelectedIndex;
      }
    }

    /// <summary>
    /// Only the run-once flag is pushed here, through the scheduler's updateSEItem when W1 and its
    /// scheduler exist, instead of maj's updateSEFromSEItem.
    /// </summary>
    private void OnlyOnceClick(object sender, RoutedEventArgs e)
    {
      if (sei != null)
      {
        sei._uneFois = duration.myBool;
        sei.faitArgument();
        if (myApp.W1 != null)
          if (myApp.W1.MyScheduler != null)
            myApp.W1.MyScheduler.updateSEItem(sei);
      }
    }



    private void onLostKeyboardFocusH(object sender, KeyboardFocusChangedEventArgs e)
    {
      maj();
    }
    /// <summary>
    /// Typing in a zone makes it free text, so maj writes the box's text instead of a stored kind;
    /// the id in mid is still written with it.
    /// </summary>
    private void onLostKeyboardFocus1(object sender, KeyboardFocusChangedEventArgs e)
    {
      typed[0] = 10;
      maj();
    }

    private void onLostKeyboardFocus2(object sender, KeyboardFocusChangedEventArgs e)
    {
      typed[1] = 10;
      maj();
    }

    private void onLostKeyboardFocus3(object sender, KeyboardFocusChangedEventArgs e)
    {

      typed[2] = 10;
      maj();

    }

    private void onLostKeyboardFocus4(object sender, KeyboardFocusChangedEventArgs e)
    {
      typed[3] = 10;
      maj();
    }

    private void onLostKeyboardFocusDuration(object sender, KeyboardFocusChangedEventArgs e)
    {
      maj();
    }

    /// <summary>
    /// Accepting every effect during drag-over is what lets drops reach the DropZone handlers.
    /// </summary>
    public void OnDragOver(object sender, DragEventArgs e)
    {
      e.Effects = DragDropEffects.All;
      e.Handled = true;
    }


    /// <summary>
    /// Return commits the duration without waiting for focus to leave the picker.
    /// </summary>
    private void myDuration_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        maj();
      }
    }
  }
}
