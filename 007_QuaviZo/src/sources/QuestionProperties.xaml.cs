/*
 * Window for editing one Survey's settings. The constructor copies the survey's fields into the
 * controls and into local fields. The handlers change those local copies: the design ID, the logo
 * ID, the user list in ser and the job schedule. putModif then writes everything back onto the
 * same Survey object. Cancel writes nothing back, while OK and Test both call putModif and then
 * set com to 1 or 2 and close, so the caller reads com to learn which button ended the dialog. The
 * schedule editor in clickConfig differs, because it changes surveyF.curGroup and jobDescription
 * at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace QuaviZo.sources
{
  public partial class QuestionProperties : Window
  {
    public App myApp;
    public myXML res;
    public Survey surveyF;
    /// <summary>
    /// Result code read by the caller: it stays 0 on Cancel or when the window is closed, becomes 1
    /// after OK and 2 after Test.
    /// </summary>
    public int com = 0;
    /// <summary>
    /// Design media ID held here until putModif copies it to surveyF.designID; both design buttons
    /// replace it.
    /// </summary>
    public int ID = 0;
    public int IDSurvey = 0;
    /// <summary>
    /// Logo media ID, where 0 means no logo; choisir and Button_Click_1 change it and putModif
    /// saves it.
    /// </summary>
    public int logo = 0;
    /// <summary>
    /// Users with access, built from the comma-separated surveyF.users and written back in the same
    /// form by putModif; every entry created here gets _right 0.
    /// </summary>
    public List<SElementRights> ser = new List<SElementRights>();
    public int previewDesignID = 0;

    public QuestionProperties(Survey survey, int idsurvey)
    {
      myApp = Application.Current as App;
      IDSurvey = idsurvey;
      InitializeComponent();
      if (myApp.myTELREVEXUser != null) defaultDesign.Visibility = Visibility.Hidden;
      surveyF = survey;
      this.Title = myApp.TELREVEX.getMessage(1798);
      this.DataContext = this;

      titleT.Text = surveyF.title;
      guidName.Text = surveyF.guid;
      ID = surveyF.designID;
      remercieT.Text = surveyF.thanks;

      if (surveyF.showStats) showStats.IsChecked = true; else showStats.IsChecked = false;
      if (surveyF.showPie) showPie.IsChecked = true; else showPie.IsChecked = false;

      logo = surveyF.logoID;

      // The combo indexes come straight from stored values; putModif maps an unselected box (-1)
      // back to 0.
      comboBoxD.SelectedIndex = surveyF.defaultStats;


      // Only bit 1 of rapportEvery drives forbid1; putModif rebuilds the value as 0 or 1, so other
      // bits are not kept.
      if ((surveyF.rapportEvery & 1) != 0) forbid1.IsChecked = true;
      comboBoxD2.SelectedIndex = surveyF.rapportType;
      comboBoxD3.SelectedIndex = surveyF.rapportType1;
      excelFilename.Text = surveyF.excelFilename;
      Description.Text = surveyF.jobDescription;

      designT.Text = "";
      // A design ID the lookup cannot name leaves the text empty instead of failing the dialog.
      try
      {
        designT.Text = myApp.getFullName(ID, true, false);
      }
      catch { }

      try
      {
        if (surveyF.users != "")
        {
          // Example: "5,12" gives two entries with _userID 5 and 12. If any item fails int.Parse,
          // ToList throws before anything is added, so ser stays empty.
          List<int> mira = surveyF.users.Split(',').Select(int.Parse).ToList();
          for (int i = 0; i < mira.Count; i++)
          {
            SElementRights ser1 = new SElementRights();
            ser1._userID = mira[i];
            ser1._right = 0;
            ser.Add(ser1);
          }
        }
      }
      catch { }

      // ItemsSource is cleared before being set again so the control rereads ser, which as a plain
      // List sends no change notices; every edit below repeats this pair.
      listUser1.ItemsSource = null;
      listUser1.ItemsSource = ser;

      if (logo != 0)
      {
        string mp1 = myApp.getFullName(logo, false, false);
        // A non-empty serviceUser selects GetBitmap, otherwise getBitmapImage is used; choisir
        // makes the same choice.
        if (myApp.myTELREVEXOptions.serviceUser != "")
        {
          myLogo.Source = myApp.GetBitmap(mp1, 0, 0);
        }
        else
        {
          myLogo.Source = myApp.getBitmapImage(mp1);
        }
      }
      // Only as many parameter boxes as myParams holds are filled, up to ten; entries past the
      // tenth are not shown.
      if (surveyF.myParams.Count > 0) param01.Text = surveyF.myParams[0];
      if (surveyF.myParams.Count > 1) param02.Text = surveyF.myParams[1];
      if (surveyF.myParams.Count > 2) param03.Text = surveyF.myParams[2];
      if (surveyF.myParams.Count > 3) param04.Text = surveyF.myParams[3];
      if (surveyF.myParams.Count > 4) param05.Text = surveyF.myParams[4];
      if (surveyF.myParams.Count > 5) param06.Text = surveyF.myParams[5];
      if (surveyF.myParams.Count > 6) param07.Text = surveyF.myParams[6];
      if (surveyF.myParams.Count > 7) param08.Text = surveyF.myParams[7];
      if (surveyF.myParams.Count > 8) param09.Text = surveyF.myParams[8];
      if (surveyF.myParams.Count > 9) param10.Text = surveyF.myParams[9];
    }

    private void clickCancel(object sender, RoutedEventArgs e)
    {
      Close();
    }

    /// <summary>
    /// Shared by OK and Test: saves the controls into surveyF and sets com to 1, which Test then
    /// overrides with 2.
    /// </summary>
    private void clickOK()
    {
      putModif();
      com = 1;
    }

    /// <summary>
    /// Lets the user pick a design media item; when the picker returns com 0, ID and the label stay
    /// unchanged.
    /// </summary>
    private void clickDesign(object sender, RoutedEventArgs e)
    {
      string myPath = "";
      AskOneMedia1 myAsk = new AskOneMedia1(myApp.TELREVEX.getMessage(1582), 0, myPath, false, false, 0, false);
      myAsk.Owner = Application.Current.MainWindow;
      myAsk.ShowDialog();
      if (myAsk.com != 0)
      {
        ID = myAsk.res;
        string myname = myApp.getFullName(ID, true, false);
        designT.Text = myname;
      }
    }

    /// <summary>
    /// Same pick as clickDesign, but it also stores the ID in slot 9 of bufVX2 and saves the
    /// options, so the choice is kept in the app options as well.
    /// </summary>
    private void clickDesign1(object sender, RoutedEventArgs e)
    {
      string myPath = "";
      AskOneMedia1 myAsk = new AskOneMedia1(myApp.TELREVEX.getMessage(1582), 0, myPath, false, false, 0, false);
      myAsk.Owner = Application.Current.MainWindow;
      myAsk.ShowDialog();
      if (myAsk.com != 0)
      {
        ID = myAsk.res;
        myApp.TELREVEX.telrevex.tvto.bufVX2[9] = ID;
        myApp.sauveOptions();
        string myname = myApp.getFullName(ID, true, false);
        designT.Text = myname;
      }
    }

    private void clickOK(object sender, RoutedEventArgs e)
    {
      clickOK();
      Close();
    }

    /// <summary>
    /// Copies every control and local field onto surveyF; the object is changed in place, so the
    /// caller sees the edits without a return value.
    /// </summary>
    public void putModif()
    {
      surveyF.title = titleT.Text;
      surveyF.guid = guidName.Text;
      surveyF.designID = ID;
      surveyF.thanks = remercieT.Text;

      if (showStats.IsChecked == true) surveyF.showStats = true; else surveyF.showStats = false;
      if (showPie.IsChecked == true) surveyF.showPie = true; else surveyF.showPie = false;

      surveyF.logoID = logo;
      surveyF.designName = "";
      try
      {
        // designName is a fixed folder prefix plus the design's full name, or stays empty if the
        // lookup throws.
        surveyF.designName = "c:\\braralin\\" + myApp.getFullName(ID, true, false);
      }
      catch
      { }
      if (comboBoxD.SelectedIndex != -1) surveyF.defaultStats = comboBoxD.SelectedIndex; else surveyF.defaultStats = 0;
      if (comboBoxD2.SelectedIndex != -1) surveyF.rapportType = comboBoxD2.SelectedIndex; else surveyF.rapportType = 0;
      if (comboBoxD3.SelectedIndex != -1) surveyF.rapportType1 = comboBoxD3.SelectedIndex; else surveyF.rapportType1 = 0;
      surveyF.excelFilename = excelFilename.Text;

      // An empty list clears surveyF.users, so removing every user clears the stored access list.
      surveyF.users = "";
      if (ser.Count > 0)
      {
        for (int i = 0; i < ser.Count; i++)
        {
          // Example: entries with _userID 5 and 12 produce "5,12".
          if (surveyF.users == "") surveyF.users = ser[i]._userID.ToString(); else surveyF.users = surveyF.users + "," + ser[i]._userID.ToString();
        }
      }
      surveyF.rapportEvery = 0;
      if (forbid1.IsChecked == true) surveyF.rapportEvery++;
      // no ends as the number of the last non-empty box, so trailing empty boxes are dropped but
      // gaps are kept: param01 "a", param02 empty and param03 "c" give ["a", "", "c"].
      int no = 0;
      surveyF.myParams = new List<string>();
      no = 0;
      if (param01.Text != "") no = 1;
      if (param02.Text != "") no = 2;
      if (param03.Text != "") no = 3;
      if (param04.Text != "") no = 4;
      if (param05.Text != "") no = 5;
      if (param06.Text != "") no = 6;
      if (param07.Text != "") no = 7;
      if (param08.Text != "") no = 8;
      if (param09.Text != "") no = 9;
      if (param10.Text != "") no = 10;

      if (no > 0) surveyF.myParams.Add(param01.Text);
      if (no > 1) surveyF.myParams.Add(param02.Text);
      if (no > 2) surveyF.myParams.Add(param03.Text);
      if (no > 3) surveyF.myParams.Add(param04.Text);
      if (no > 4) surveyF.myParams.Add(param05.Text);
      if (no > 5) surveyF.myParams.Add(param06.Text);
      if (no > 6) surveyF.myParams.Add(param07.Text);
      if (no > 7) surveyF.myParams.Add(param08.Text);
      if (no > 8) surveyF.myParams.Add(param09.Text);
      if (no > 9) surveyF.myParams.Add(param10.Text);
    }

    /// <summary>
    /// Adds the user chosen in choixUsers, whose com holds the chosen ID, with 0 meaning nothing
    /// was chosen; an ID already in ser is refused with a message.
    /// </summary>
    private void clickAddUser1(object sender, RoutedEventArgs e)
    {
      int userID = 0;
      if (myApp.myTELREVEXUser != null) userID = myApp.myTELREVEXUser.Compteur;
      choixUsers sfd = new choixUsers(userID);
      sfd.Owner = Application.Current.MainWindow;
      sfd.ShowDialog();
      if (sfd.com != 0)
      {
        if (ser.Count > 0)
        {
          for (int i = 0; i < ser.Count; i++)
          {
            if (ser[i]._userID == sfd.com)
            {
              MessageBox.Show("User is already here!");
              return;
            }
          }
        }
        SElementRights ser1 = new SElementRights();
        ser1._userID = sfd.com;
        ser1._right = 0;

        ser.Add(ser1);
        listUser1.ItemsSource = null;
        listUser1.ItemsSource = ser;
      }
    }

    /// <summary>
    /// Adds the current user's Compteur, or 0 when no user is logged in; it stops if an entry with
    /// ID 0 is already present.
    /// </summary>
    private void clickAddUser2(object sender, RoutedEventArgs e)
    {
      if (ser.Count > 0)
      {
        for (int i = 0; i < ser.Count; i++)
        {
          if (ser[i]._userID == 0)
          {
            MessageBox.Show("Master admin is already here!");
            return;
          }
        }
      }
      SElementRights ser1 = new SElementRights();
      ser1._right = 0;
      if (myApp.myTELREVEXUser != null)
      {
        ser1._userID = myApp.myTELREVEXUser.Compteur;
      }
      else
        ser1._userID = 0;
      ser.Add(ser1);
      listUser1.ItemsSource = null;
      listUser1.ItemsSource = ser;
    }

    private void ClickDelete1(object sender, RoutedEventArgs e)
    {
      if (listUser1.SelectedItem != null)
      {
        SElementRights d = listUser1.SelectedItem as SElementRights;
        // An entry with _userID 0 can't be removed on its own; only ClickDeleteAll1 drops it.
        if (d._userID != 0)
        {
          ser.Remove(d);
          listUser1.ItemsSource = null;
          listUser1.ItemsSource = ser;
        }
      }
    }

    private void ClickDeleteAll1(object sender, RoutedEventArgs e)
    {
      listUser1.ItemsSource = null;
      // The list is only cleared here; putModif saves the empty access list on OK or Test.
      ser = new List<SElementRights>();
    }

    private void ClickTest(object sender, RoutedEventArgs e)
    {
      clickOK();
      com = 2;
      Close();
    }

    private void ImageEdit_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      choisir();
    }

    /// <summary>
    /// Opens the media picker at a starting folder: the user's startingLevelVideos if set, else the
    /// item selected in W1's list when its dirType is 1, else 0.
    /// </summary>
    private void choisir()
    {
      int ino = 0;
      if (myApp.myTELREVEXUser != null && myApp.myTELREVEXUser.startingLevelVideos != 0)
      {
        ino = myApp.myTELREVEXUser.startingLevelVideos;
      }
      if (ino == 0)
      {
        int j = myApp.W1.myLoadOnDemand1.selMediaItems;
        if (j != 0 && myApp.mil[j].dirType == 1)
        {
          ino = j;
        }
      }
      AskOneMedia myAsk = new AskOneMedia(myApp.TELREVEX.getMessage(1701), 1, ino, false, 0);
      myAsk.Owner = Application.Current.MainWindow;
      myAsk.ShowDialog();

      if (myAsk.com != 0)
      {
        // logo changes only after the bitmap loads, so a failed load keeps the previous logo.
        try
        {
          string mp1 = myApp.getFullName(myAsk.res, false, false);
          if (myApp.myTELREVEXOptions.serviceUser != "")
          {
            myLogo.Source = myApp.GetBitmap(mp1, 0, 0);
          }
          else
          {
            myLogo.Source = myApp.getBitmapImage(mp1);
          }
          logo = myAsk.res;
        }
        catch { }
      }
    }

    /// <summary>
    /// Acts as a toggle: clears the logo when one is set, otherwise opens the picker.
    /// </summary>
    private void Button_Click_1(object sender, RoutedEventArgs e)
    {
      if (logo != 0)
      {
        myLogo.Source = null;
        logo = 0;
      }
      else
        choisir();
    }

    /// <summary>
    /// Edits the schedule job for this survey. When curGroup is empty, an existing job is loaded by
    /// jobID; if that fails, jobID is reset to 0 and a new job is made, named for example
    /// Survey_7_Poll for IDSurvey 7 and title Poll.
    /// </summary>
    private void clickConfig(object sender, RoutedEventArgs e)
    {
      if (surveyF.jobID != 0 )
      {
        if (surveyF.curGroup == null)
        {
          surveyF.curGroup = myApp.getJob(surveyF.jobID);
        }
        if (surveyF.curGroup == null)
        {
          surveyF.jobID = 0;
        }
      }
      if (surveyF.curGroup == null)
      {
        surveyF.curGroup = new ScheduledJobs();
        if (surveyF.title != "") surveyF.curGroup.name = "Survey_" + IDSurvey.ToString() + "_" + surveyF.title; else surveyF.curGroup.name = "Survey_" + IDSurvey.ToString();
      }
      // type and id are set on every call, whether the job was loaded or newly made.
      surveyF.curGroup.type = 1;
      surveyF.curGroup.id = IDSurvey;

      ChoixConditionJob sfd = new ChoixConditionJob(surveyF.curGroup);
      sfd.Owner = Application.Current.MainWindow;
      sfd.ShowDialog();
      // The description is refreshed whatever the dialog result, and these changes land on surveyF
      // at once, even if the window is later cancelled.
      surveyF.jobDescription = myApp.getJobRecurenceText(surveyF.curGroup);
      Description.Text = surveyF.jobDescription;
    }
  }
}
