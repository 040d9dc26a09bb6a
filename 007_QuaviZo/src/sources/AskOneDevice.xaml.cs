/*
 * Lists the App's computers that the current user may pick, and hands the picked ones back to the
 * caller. The constructor connects or refreshes through the App, filters listeComputers by level,
 * wraps each kept computer in an everyWhereDatas and binds that list to Liste1. Confirming by
 * button or double-click copies the selection into res and sets com to 1. Escape or the plain
 * close handler leave com at 0.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.ServiceProcess;

namespace QuaviZo.sources
{
  public partial class AskOneDevice : Window
  {
    public App myApp;
    /// <summary>
    /// Stays 0 unless onOK ran, so a caller can tell a confirmed close from a cancel.
    /// </summary>
    public int com = 0;

    public List<everyWhereDatas> myList { get; set; }

    /// <summary>
    /// Stays null after a cancel, or after a confirm with nothing selected.
    /// </summary>
    public List<everyWhereDatas> res = null;

    public AskOneDevice(string windowTitle)
    {
      myApp = Application.Current as App;          // current App instance
      InitializeComponent();
      this.Title = windowTitle;

      myList = new List<everyWhereDatas>();

      if (myApp.connectedEVW == 0) { myApp.connectToEveryWhere(); } else { myApp.updateListEveryWhere(false); }

      // Checked again because the connect attempt may leave connectedEVW at 0, and then the list
      // stays empty.
      if (myApp.connectedEVW != 0)
      {
        if (myApp.listeComputers != null && myApp.listeComputers.Count > 0)
        {
          for (int i = 0; i < myApp.listeComputers.Count; i++)
          {
            bool solved = false;
            // With no user, or a startingLevel of 0, every computer is kept; otherwise a computer
            // whose level is 0 is dropped.
            if (myApp.myTELREVEXUser != null && myApp.myTELREVEXUser.startingLevel != 0)
            {
              if (myApp.listeComputers[i].level != 0)
              {
                solved = myApp.verifieSiLevelDansStartingLevel(myApp.listeComputers[i].level, myApp.myTELREVEXUser.startingLevel);
                if (!solved)
                {
                  int k = 460;
                  // Tries rights slots 460, 462, 464, 466 and 468 as other starting levels,
                  // skipping zeros and values that are not keys of sll, and stops at the first one
                  // that accepts the computer's level.
                  for (int j = 0; j < 10; j += 2)
                  {
                    if (myApp.myTELREVEXUser.R.rights[k + j] != 0)
                    {
                      int er = myApp.myTELREVEXUser.R.rights[k + j];
                      if (myApp.sll.ContainsKey(er))
                      {
                        solved = myApp.verifieSiLevelDansStartingLevel(myApp.listeComputers[i].level, er);
                        if (solved) { break; }
                      }
                    }
                  }
                }
              }
            }
            else
            {
              solved = true;
            }

            if (solved)
            {
              everyWhereDatas itE1 = new everyWhereDatas();
              itE1.id = myApp.listeComputers[i].counterID;
              itE1.computer = myApp.listeComputers[i];
              myList.Add(itE1);
            }
          }
        }
      }
      myApp.updateDeviceItem(myList);
      Liste1.ItemsSource = myList;
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      base.OnPreviewKeyDown(e);

      if (e.Key == Key.Escape)
      {
        Close();
      }
    }

    private void fermer(object sender, RoutedEventArgs e)
    {
      Close();
    }

    public void onOK()
    {
      if (Liste1.SelectedItems.Count > 0)
      {
        res = new List<everyWhereDatas>();

        for (int i = 0, nb = Liste1.SelectedItems.Count; i < nb; i++)
        {
          everyWhereDatas evw = Liste1.SelectedItems[i] as everyWhereDatas;
          res.Add(evw);
        }
      }
      com = 1;
      Close();
    }

    private void fermerOK(object sender, RoutedEventArgs e)
    {
      onOK();
    }

    private void Liste1_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
    {
      onOK();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      this.UpdateLayout();
    }

    private void Liste1_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {

    }
  }
}
