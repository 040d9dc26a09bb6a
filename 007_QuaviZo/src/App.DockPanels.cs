/*
 * Opens, restores, toggles and closes the docked panels of the main window, and routes property
 * and parameter pages to the right host. Each open method keeps one panel in an App field. When
 * the field is null it creates the panel and adds it to W1's document container. When the panel is
 * in the dock container's closed list it restores it. Otherwise it closes the panel and clears the
 * field, unless a force flag asks it to stay open and be activated. A separate path encrypts the
 * user's credentials with AES-CBC and opens a web logon address in the shell.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Security.Permissions;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DevComponents.WpfEditors;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Editors;

using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Editors.Validation;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Xpf.Ribbon;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using ImageProcessor;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Identity.Client;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Microsoft.SharePoint.Client;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharpFont;
using SuperSocket.ClientEngine;
using SuperSocket.ClientEngine.Proxy;
using WebSocket4Net;
using QuaviZo.sources;



namespace QuaviZo
{
  public partial class App : Application
  {
    /// <summary>
    /// Toggles the panel without a force option: a second call on an open panel closes it and
    /// clears the field, so the next call builds a new instance.
    /// </summary>
    public void openRedmineWindow(Boolean selected)
    {
      try
      {
        // A null field means the panel was never built, or was discarded by a close or by an
        // earlier failure.
        if (wredmineWindow == null)
        {

          wredmineWindow = new QuaviZo.sources.redmineWindow();

          W1.documentContainer.Add(wredmineWindow);
          if (selected) W1.DemoDockContainer.DockController.Activate(wredmineWindow);
        }
        else
        {
          // The null and Count checks come before Contains, so an empty or missing closed list
          // falls through to the close branch.
          if (W1.DemoDockContainer.ClosedPanels != null && W1.DemoDockContainer.ClosedPanels.Count > 0 && W1.DemoDockContainer.ClosedPanels.Contains(wredmineWindow))
          {
            W1.DemoDockContainer.DockController.Restore(wredmineWindow);
            if (selected) W1.DemoDockContainer.DockController.Activate(wredmineWindow);
          }
          else
          {
            W1.DemoDockContainer.DockController.Close(wredmineWindow);
            wredmineWindow = null;
          }
        }
      }
      catch (Exception e)
      {
        // Any failure is logged and the field is cleared, so the next call starts over with a new
        // panel rather than reusing a half-built one.
        TELREVEX.AjouteDebug("openredmineWindow error:" + e.Message);
        wredmineWindow = null;
      }
    }


    /// <summary>
    /// Same toggle as the other panels, but it also shows and selects the matching ribbon tab on
    /// open, and hides it and returns to MenuPrincipal on close. With force set, an already open
    /// panel stays open and is brought forward instead of closing.
    /// </summary>
    public void openWayFindingWindow(Boolean selected, Boolean force)
    {
      try
      {
        if (wWayFindingWindow == null)
        {

          wWayFindingWindow = new QuaviZo.sources.WayFindingWindow();

          W1.documentContainer.Add(wWayFindingWindow);
          if (selected) W1.DemoDockContainer.DockController.Activate(wWayFindingWindow);
          // IsSelected is set both before and after IsVisible, so the selection is requested again
          // once the tab is visible.
          W1.WayFindingWindowTab.IsSelected = true;
          W1.WayFindingWindowTab.IsVisible = true;
          W1.WayFindingWindowTab.IsSelected = true;

        }
        else
        {
          if (W1.DemoDockContainer.ClosedPanels != null && W1.DemoDockContainer.ClosedPanels.Count > 0 && W1.DemoDockContainer.ClosedPanels.Contains(wWayFindingWindow))
          {
            W1.WayFindingWindowTab.IsVisible = true;

            W1.WayFindingWindowTab.IsSelected = true;

            W1.DemoDockContainer.DockController.Restore(wWayFindingWindow);
            if (selected) W1.DemoDockContainer.DockController.Activate(wWayFindingWindow);
          }
          else
          {
            // Without force, a call on a visible panel acts as a toggle: the tab is hidden, the
            // main menu tab is selected, then the panel is closed and released.
            if (!force)
            {
              W1.WayFindingWindowTab.IsVisible = false;
              W1.MenuPrincipal.IsSelected = true;
              W1.DemoDockContainer.DockController.Close(wWayFindingWindow);
              wWayFindingWindow = null;
            }
            else
            {
              W1.WayFindingWindowTab.IsVisible = true;

              W1.WayFindingWindowTab.IsSelected = true;
              W1.DemoDockContainer.DockController.Activate(wWayFindingWindow);

            }

          }
        }

      }
      catch (Exception e)
      {
        TELREVEX.AjouteDebug("openWayFindingWindow error:" + e.Message);
        wWayFindingWindow = null;
      }
    }


    /// <summary>
    /// Follows the same create, restore or toggle pattern, but drives the menu through showMenu
    /// instead of a tab. Value 6 is used while the panel is shown and 0 when it is closed.
    /// </summary>
    public void openQuestionWindow(Boolean selected, Boolean force)
    {
      try
      {
        if (wQuestionWindow == null)
        {

          wQuestionWindow = new QuaviZo.sources.questionWindow();

          W1.documentContainer.Add(wQuestionWindow);
          if (selected) W1.DemoDockContainer.DockController.Activate(wQuestionWindow);
          showMenu(6);
        }
        else
        {
          if (W1.DemoDockContainer.ClosedPanels != null && W1.DemoDockContainer.ClosedPanels.Count > 0 && W1.DemoDockContainer.ClosedPanels.Contains(wQuestionWindow))
          {
            showMenu(6);
            W1.DemoDockContainer.DockController.Restore(wQuestionWindow);
            if (selected) W1.DemoDockContainer.DockController.Activate(wQuestionWindow);
          }
          else
          {
            if (!force)
            {
              // showMenu(0) runs before the panel closes, so the menu is switched even if Close
              // fails and the catch clears the field.
              showMenu(0);
              W1.DemoDockContainer.DockController.Close(wQuestionWindow);
              wQuestionWindow = null;
            }
            else
            {
              showMenu(6);
              W1.DemoDockContainer.DockController.Activate(wQuestionWindow);

            }
          }
        }

      }
      catch (Exception e)
      {
        TELREVEX.AjouteDebug("openQuestionWindow error:" + e.Message);
        wQuestionWindow = null;
      }
    }

    /// <summary>
    /// Mirrors openWayFindingWindow for the cinema panel and its CinemaWindowTab, including the
    /// double IsSelected around IsVisible.
    /// </summary>
    public void openCinemaWindow(Boolean selected, Boolean force)
    {
      try
      {
        if (wCinemaWindow == null)
        {

          wCinemaWindow = new QuaviZo.sources.cinemaWindow();

          W1.documentContainer.Add(wCinemaWindow);
          if (selected) W1.DemoDockContainer.DockController.Activate(wCinemaWindow);
          W1.CinemaWindowTab.IsSelected = true;
          W1.CinemaWindowTab.IsVisible = true;
          W1.CinemaWindowTab.IsSelected = true;

        }
        else
        {
          if (W1.DemoDockContainer.ClosedPanels != null && W1.DemoDockContainer.ClosedPanels.Count > 0 && W1.DemoDockContainer.ClosedPanels.Contains(wCinemaWindow))
          {
            W1.CinemaWindowTab.IsVisible = true;

            W1.CinemaWindowTab.IsSelected = true;

            W1.DemoDockContainer.DockController.Restore(wCinemaWindow);
            if (selected) W1.DemoDockContainer.DockController.Activate(wCinemaWindow);
          }
          else
          {
            if (!force)
            {
              W1.CinemaWindowTab.IsVisible = false;
              W1.MenuPrincipal.IsSelected = true;
              W1.DemoDockContainer.DockController.Close(wCinemaWindow);
              wCinemaWindow = null;
            }
            else
            {
              W1.CinemaWindowTab.IsVisible = true;
              W1.CinemaWindowTab.IsSelected = true;
              W1.DemoDockContainer.DockController.Activate(wCinemaWindow);

            }

          }
        }

      }
      catch (Exception e)
      {
        TELREVEX.AjouteDebug("openCinemaWindow error:" + e.Message);
        wCinemaWindow = null;
      }
    }

    /// <summary>
    /// Plain toggle with force support; it touches no tab, menu or mode flag.
    /// </summary>
    public void openEveryWherePlannedWindows(Boolean selected, Boolean force)
    {
      try
      {
        if (wEveryWherePlannedWindows == null)
        {

          wEveryWherePlannedWindows = new QuaviZo.sources.everyWherePlannedWindows();

          W1.documentContainer.Add(wEveryWherePlannedWindows);
          if (selected) W1.DemoDockContainer.DockController.Activate(wEveryWherePlannedWindows);

        }
        else
        {
          if (W1.DemoDockContainer.ClosedPanels != null && W1.DemoDockContainer.ClosedPanels.Count > 0 && W1.DemoDockContainer.ClosedPanels.Contains(wEveryWherePlannedWindows))
          {

            W1.DemoDockContainer.DockController.Restore(wEveryWherePlannedWindows);
            if (selected) W1.DemoDockContainer.DockController.Activate(wEveryWherePlannedWindows);
          }
          else
          {
            if (!force)
            {
              W1.DemoDockContainer.DockController.Close(wEveryWherePlannedWindows);
              wEveryWherePlannedWindows = null;
            }
            else
            {
              W1.DemoDockContainer.DockController.Activate(wEveryWherePlannedWindows);

            }

          }
        }

      }
      catch (Exception e)
      {
        TELREVEX.AjouteDebug("openEveryWherePlannedWindows error:" + e.Message);
        wEveryWherePlannedWindows = null;
      }
    }

    /// <summary>
    /// Keeps SEMode.DASHBOARD in step with the panel: it is set true on create and restore, and
    /// false on a non-forced close. A forced call on an open panel leaves the flag as it is and
    /// only reselects menu 4.
    /// </summary>
    public void openDashboardWindow(Boolean selected, Boolean force)
    {
      try
      {
        if (wDashboardWindow == null)
        {

          wDashboardWindow = new QuaviZo.sources.DashboardWindow();

          W1.documentContainer.Add(wDashboardWindow);
          if (selected) W1.DemoDockContainer.DockController.Activate(wDashboardWindow);
          SEMode.DASHBOARD = true;
          W1.tabProperties9.IsSelected = true;
          showMenu(4);
        }
        else
        {
          if (W1.DemoDockContainer.ClosedPanels != null && W1.DemoDockContainer.ClosedPanels.Count > 0 && W1.DemoDockContainer.ClosedPanels.Contains(wDashboardWindow))
          {
            SEMode.DASHBOARD = true;
            W1.tabProperties9.IsSelected = true;
            showMenu(4);
            W1.DemoDockContainer.DockController.Restore(wDashboardWindow);
            if (selected) W1.DemoDockContainer.DockController.Activate(wDashboardWindow);
          }
          else
          {
            if (!force)
            {
              SEMode.DASHBOARD = false;

              showMenu(0);
              W1.DemoDockContainer.DockController.Close(wDashboardWindow);
              wDashboardWindow = null;
            }
            else
            {
              showMenu(4);
              W1.DemoDockContainer.DockController.Activate(wDashboardWindow);

            }

          }
        }

      }
      catch (Exception e)
      {
        TELREVEX.AjouteDebug("openDashboardWindow error:" + e.Message);
        wDashboardWindow = null;
      }
    }

    /// <summary>
    /// Differs from the other toggles. An open panel is never closed here: without force the call
    /// does nothing, and with force it shows menu 3 and activates the panel. On restore, menu 3 is
    /// shown only when force is set. Opening or restoring hides tabProperties6, sets SEMode.BDD and
    /// selects tabProperties8.
    /// </summary>
    public void openBDDWindow(Boolean selected, Boolean force)
    {

      try
      {
        if (wBDDWindow == null)
        {

          wBDDWindow = new QuaviZo.sources.BDDWindow();

          W1.documentContainer.Add(wBDDWindow);
          if (selected) W1.DemoDockContainer.DockController.Activate(wBDDWindow);
          W1.tabProperties6.Visibility = Visibility.Hidden;
          SEMode.BDD = true;
          W1.tabProperties8.IsSelected = true;
          showMenu(3);
        }
        else
        {
          if (W1.DemoDockContainer.ClosedPanels != null && W1.DemoDockContainer.ClosedPanels.Count > 0 && W1.DemoDockContainer.ClosedPanels.Contains(wBDDWindow))
          {
            W1.tabProperties6.Visibility = Visibility.Hidden;
            SEMode.BDD = true;
            W1.tabProperties8.IsSelected = true;
            if (force)
            {
              showMenu(3);
            }
            W1.DemoDockContainer.DockController.Restore(wBDDWindow);
            if (selected) W1.DemoDockContainer.DockController.Activate(wBDDWindow);
          }
          else
          {
            if (force)
            {
              showMenu(3);
              W1.DemoDockContainer.DockController.Activate(wBDDWindow);
            }
          }
        }

      }
      catch (Exception e)
      {
        TELREVEX.AjouteDebug("openBDDWindow error:" + e.Message);
        wBDDWindow = null;
      }


    }
    /// <summary>
    /// Encrypts the ASCII bytes of the text with Rijndael in CBC mode with PKCS7 padding. The key
    /// length picks the AES size: 16, 24 or 32 bytes. The output is the text length rounded up to
    /// the next multiple of 16. For example, 20 bytes become 32, and exactly 16 bytes also become
    /// 32, because PKCS7 then adds a whole padding block.
    /// </summary>
    static byte[] EncryptByteFromString(string textToEncrypt, byte[] key, byte[] iv)
    {

      // Encoding.ASCII turns any non-ASCII character, such as an accented letter in a password,
      // into '?' before encryption.
      byte[] bytesInClear = Encoding.ASCII.GetBytes(textToEncrypt);

      // The text is encoded before the key and IV checks, so a null text throws from GetBytes
      // before these checks run.
      if (key == null || key.Length <= 0) throw new ArgumentNullException("key");
      if (iv == null || iv.Length <= 0) throw new ArgumentNullException("key");

      using (RijndaelManaged aesAlg = new RijndaelManaged())
      {
        aesAlg.Mode = CipherMode.CBC;
        aesAlg.Padding = PaddingMode.PKCS7;
        aesAlg.FeedbackSize = 128;

        aesAlg.Key = key;
        aesAlg.IV = iv;

        ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

        try
        {
          byte[] encrypted = null;
          using (MemoryStream ms = new MemoryStream())
          {
            // The CryptoStream has to be disposed before ms.ToArray is read, because disposing
            // writes the last padded block; reading inside the using would lose it.
            using (CryptoStream csEncrypt = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
            {
              csEncrypt.Write(bytesInClear, 0, bytesInClear.Length);
            }

            encrypted = ms.ToArray();
          }

          // Any exception while encrypting is swallowed and the method returns null instead.
          return encrypted;
        }
        catch
        {
        }
          

      }
      return null;
    }

    /// <summary>
    /// Builds a "user=...;password=...;date=..." string from the logged-in user, encrypts and
    /// Base64-encodes it, and opens the resulting web logon address with the shell. With no user
    /// object, it only shows a message box.
    /// </summary>
    public void demarreWA()
      {
            if (myTELREVEXUser != null)
        {
            CultureInfo cultureinfo = new CultureInfo("fr-FR");
            DateTime mtime = DateTime.Now;
            // The date uses the fr-FR culture and the format "MM-dd-yyyy HH:mm": two-digit month,
            // two-digit day, four-digit year and 24-hour time to the minute. Seconds are left out.
            string textToEncrypt = "user=" + myTELREVEXUser.email + ";password=" + userPassword + ";date=" + mtime.ToString("MM-dd-yyyy HH:mm", cultureinfo);
            byte[] mkeyByte = Encoding.UTF8.GetBytes("KEY_PLACEHOLDER_");
            byte[] mivByte = Encoding.UTF8.GetBytes("IV_PLACEHOLDER__");
            byte[] result = EncryptByteFromString(textToEncrypt, mkeyByte, mivByte);
            string encrypted64 = Convert.ToBase64String(result);
            TELREVEX.AjouteDebug("ClickLogAsDorvoMex encoded");
            // Every '/' in the Base64 text is replaced with the marker string, so the id value
            // carries no slash; '+' and '=' are left unchanged.
            encrypted64 = encrypted64.Replace("/", "$$TELREVEX$$");
            try
            {
                // The web address is derived from entry 10 of bufSX by cutting it at its last '/'.
                // For example, "a/b/c" becomes "a/b", then "/webaccess/logon?id=" and the token
                // are appended.
                string buf = TELREVEX.telrevex.tvto.bufSX[10];
                int p = buf.LastIndexOf('/');
                // If the entry has no '/', LastIndexOf gives -1, Substring throws, and the empty
                // catch below drops the launch without telling the user.
                buf = buf.Substring(0, p);
                buf = buf + "/webaccess/logon?id=" + encrypted64;
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(buf) { UseShellExecute = true });
            }
            catch
            {
            }
        }
        else
      {
        MessageBox.Show("Il faut utiliser cette commande avec un compte utilisateur et non le compte admin");
      }
    }

    /// <summary>
    /// Toggle without force. When a closed panel is restored, update() is called on it so it shows
    /// fresh content before it is activated.
    /// </summary>
    public void openMessageUWindow(Boolean selected)
    {
      try
      {
        if (wmessageUWindow == null)
        {

          wmessageUWindow = new QuaviZo.sources.messageUWindow();

          W1.documentContainer.Add(wmessageUWindow);
          if (selected) W1.DemoDockContainer.DockController.Activate(wmessageUWindow);
        }
        else
        {
          if (W1.DemoDockContainer.ClosedPanels != null && W1.DemoDockContainer.ClosedPanels.Count > 0 && W1.DemoDockContainer.ClosedPanels.Contains(wmessageUWindow))
          {
            W1.DemoDockContainer.DockController.Restore(wmessageUWindow);
            wmessageUWindow.update();
            if (selected) W1.DemoDockContainer.DockController.Activate(wmessageUWindow);
          }
          else
          {
            W1.DemoDockContainer.DockController.Close(wmessageUWindow);
            wmessageUWindow = null;
          }
        }
      }
      catch (Exception e)
      {
        TELREVEX.AjouteDebug("openmessageUWindow error:" + e.Message);
        wmessageUWindow = null;
      }
    }


    /// <summary>
    /// Same pattern as openMessageUWindow, but the field holds a dorvimexWindow instance. It is
    /// refreshed with update() after a restore.
    /// </summary>
    public void openbnpWindow(Boolean selected)
    {
      try
      {
        if (wbnpWindow == null)
        {

          wbnpWindow = new QuaviZo.sources.dorvimexWindow();

          W1.documentContainer.Add(wbnpWindow);
          if (selected) W1.DemoDockContainer.DockController.Activate(wbnpWindow);
        }
        else
        {
          if (W1.DemoDockContainer.ClosedPanels != null && W1.DemoDockContainer.ClosedPanels.Count > 0 && W1.DemoDockContainer.ClosedPanels.Contains(wbnpWindow))
          {
            W1.DemoDockContainer.DockController.Restore(wbnpWindow);
            wbnpWindow.update();
            if (selected) W1.DemoDockContainer.DockController.Activate(wbnpWindow);
          }
          else
          {
            W1.DemoDockContainer.DockController.Close(wbnpWindow);
            wbnpWindow = null;
          }
        }
      }
      catch (Exception e)
      {
        TELREVEX.AjouteDebug("openbnpWindow error:" + e.Message);
        wbnpWindow = null;
      }
    }
    /// <summary>
    /// Chooses the page shown in the IDParameters host frame. num 0 navigates to an
    /// IDParametersNothing page and num 1 to a new IDParameters page; any other num navigates
    /// nowhere.
    /// </summary>
    public void openIDParameters(int num, int mode, int id, int depuis)
    {
      // -1 keeps the previously stored id. Any other value, including 0, replaces it before the
      // early return, so the id is stored even when the host window is not open.
      if (id != -1) idForIDParameters = id;
      if (wIDParametersWindow == null) return;
      // Before leaving the current IDParameters page, metReadyToTestAFalse runs first and then
      // verifieSiChange checks it for changes.
      if (wIDParameters != null) { metReadyToTestAFalse();  wIDParameters.verifieSiChange(); }
      switch (num)
      {
        case 0:
          // The empty page is navigated to only while wIDParametersNothing is null.
          if (wIDParametersNothing == null)
          {
            IDParametersNothing myID = new IDParametersNothing();
            wIDParametersWindow.myFrame.NavigationService.Navigate(myID);
          }


          break;
        case 1:
          // The old page's VLC playback is closed before a new IDParameters page replaces it.
          if (wIDParameters != null) wIDParameters.closeVLC();
          IDParameters myID1 = new IDParameters();
          wIDParametersWindow.myFrame.NavigationService.Navigate(myID1);
          break;
      }
    }
    /// <summary>
    /// Maps a caller code and its sender to an openIDParameters call. Most codes show the empty
    /// page with id 0, each with its own last argument: 1, 3, 4, 6 or 7. Only codes 4, 5 and 11
    /// open a real IDParameters page.
    /// </summary>
    public void gereIDParametersWindow(int num, object sender)
    {
      switch (num)
      {
        case 0:
          openIDParameters(0, 1, 0, 1);
          break;
        case 1:
          // Code 1 differs from code 0 only in first asking autoriseSElement(0, null).
          if (autoriseSElement(0, null))
            openIDParameters(0, 1, 0, 1);
          break;
        case 2:
          // For code 2, only an SEItem sender with typeSEI 2 or 3 changes the page. Other types,
          // other typeSEI values and a non-SEItem sender do nothing.
          SEItem myse = sender as SEItem;
          if (myse != null)
          {
            switch (myse.typeSEI)
            {
              case 0:
              case 1:
              case 4:
              case 5:
                break;
              case 2:
              case 3:
                openIDParameters(0, 1, 0, 3);
                break;
            }
          }
          break;
        case 3:
          openIDParameters(0, 1, 0, 4);
          break;
        case 4:
        case 5:
        case 11:
          // Needs autorise(16, false) and a MediaItems sender. The item's compteur becomes the
          // stored id, and the fourth argument is 5.
          if (autorise(16, false))
          {
            MediaItems mi = sender as MediaItems;
            if (mi != null)
            {

              openIDParameters(1, 1, mi.compteur, 5);
            }

          }
          break;
        case 6:
        case 7:

          if (autorise(16, false))
          {
            openIDParameters(0, 1, 0, 6);
          }
          break;
        case 8:
        case 9:
          openIDParameters(0, 1, 0, 7);
          break;
      }
    }

    /// <summary>
    /// Records id as the selected schedule group and acts only when that group's dirType is 0. It
    /// may open its properties, and it opens its parameter panel when the schedule group tab is
    /// already selected or when mode forces it.
    /// </summary>
    public void montreGroup(int id, bool mode)
    {
      selectedScheduleGroups = id;
      ScheduleGroups g = sgl[id];
      if (g.dirType == 0)
      {
        // Properties open only when nePasAfficherLesProprietes is false and autoriseScheduleGroups
        // allows group g; the 10, 0 and 1 arguments select that view in openProperties.
        if ((!nePasAfficherLesProprietes) && (autoriseScheduleGroups(0, g))) openProperties(10, 0, g, 1);
        if ((W1.scheduleGroupTab.IsSelected) || (mode))
        {
          openScheduleGroupParameters(id, true);
          // The panel is activated and menu 1 is shown after openScheduleGroupParameters has run
          // for this id.
          W1.DemoDockContainer.DockController.Activate(wscheduleGroupParameters);
          showMenu(1);
        }
      }
    }


    /// <summary>
    /// Event handler that records which property page the sender is. Every property page reference
    /// is first cleared, then the one whose type matches the sender is stored, so at most the
    /// current page's field stays non-null in the usual case.
    /// </summary>
    public void getWMainPage(object sender, EventArgs e)
    {

      wPropertiesNothing = null;
      wPropertiesSEILVideo = null;
      wPropertiesSEILDesign = null;
      wPropertiesSEILPPT = null;
      wPropertiesSEILQuestion = null;
      wPropertiesSEILCinema = null;
      wPropertiesSEILExcel = null;
      wPropertiesSEILPage = null;
      wPropertiesSEILDirectory = null;
      wPropertiesSEILImage = null;
      wPropertiesSEILPDF = null;
      wPropertiesSEILMeteo = null;
      wPropertiesSEILRSS = null;
      wPropertiesSEILBDD = null;
      wPropertiesSEILURL = null;
      wPropertiesSEILGroupe = null;
      wPropertiesSEILCommande = null;
      wPropertiesSEILCommandeMZStart = null;
      wPropertiesSEILCommandeMZBackStart = null;
      wPropertiesSEILCommandeOVMZStart = null;
      wPropertiesSEILXMLCommand = null;
      wPropertiesSEILXMLCommand2 = null;
      wPropertiesSE = null;
      wPropertiesSchedule = null;
      wPropertiesScheduleLevel = null;
      wPropertiesPlayerPC = null;
      wPropertiesWFNode = null;
      wPropertiesPlayerPCLocal = null;
      // The checks are independent ifs with no early exit. A sender matching several of these
      // types fills each matching field, and a sender of none leaves them all null.
      if (sender is PropertiesPlayerPCLocal) wPropertiesPlayerPCLocal = sender as PropertiesPlayerPCLocal;
      if (sender is PropertiesWFNode) wPropertiesWFNode = sender as PropertiesWFNode;
      if (sender is PropertiesPlayerPC) wPropertiesPlayerPC = sender as PropertiesPlayerPC;
      if (sender is PropertiesNothing) wPropertiesNothing = sender as PropertiesNothing;
      if (sender is PropertiesSEILVideo1) wPropertiesSEILVideo = sender as PropertiesSEILVideo1;
      if (sender is PropertiesSEILDesign) wPropertiesSEILDesign = sender as PropertiesSEILDesign;
      if (sender is PropertiesSEILPPT) wPropertiesSEILPPT = sender as PropertiesSEILPPT;
      if (sender is PropertiesSEILQuestion) wPropertiesSEILQuestion = sender as PropertiesSEILQuestion;
      if (sender is PropertiesSEILCinema) wPropertiesSEILCinema = sender as PropertiesSEILCinema;
      if (sender is PropertiesSEILExcel) wPropertiesSEILExcel = sender as PropertiesSEILExcel;
      if (sender is PropertiesSEILPage) wPropertiesSEILPage = sender as PropertiesSEILPage;
      if (sender is PropertiesSEILDirectory) wPropertiesSEILDirectory = sender as PropertiesSEILDirectory;
      if (sender is PropertiesSEILImage) wPropertiesSEILImage = sender as PropertiesSEILImage;
      if (sender is PropertiesSEILPDF) wPropertiesSEILPDF = sender as PropertiesSEILPDF;
      if (sender is PropertiesSEILMeteo) wPropertiesSEILMeteo = sender as PropertiesSEILMeteo;
      if (sender is PropertiesSEILRSS) wPropertiesSEILRSS = sender as PropertiesSEILRSS;
      if (sender is PropertiesSEILBDD) wPropertiesSEILBDD = sender as PropertiesSEILBDD;
      if (sender is PropertiesSEILURL) wPropertiesSEILURL = sender as PropertiesSEILURL;
      if (sender is PropertiesSEILGroupe) wPropertiesSEILGroupe = sender as PropertiesSEILGroupe;
      if (sender is PropertiesSEILCommande) wPropertiesSEILCommande = sender as PropertiesSEILCommande;
      if (sender is PropertiesSEILCommandeMZStart) wPropertiesSEILCommandeMZStart = sender as PropertiesSEILCommandeMZStart;
      if (sender is PropertiesSEILCommandeMZBackStart) wPropertiesSEILCommandeMZBackStart = sender as PropertiesSEILCommandeMZBackStart;
      if (sender is PropertiesSEILCommandeOVMZStart) wPropertiesSEILCommandeOVMZStart = sender as PropertiesSEILCommandeOVMZStart;
      if (sender is PropertiesSEILXMLCommand) wPropertiesSEILXMLCommand = sender as PropertiesSEILXMLCommand;
      if (sender is PropertiesSEILXMLCommand2) wPropertiesSEILXMLCommand2 = sender as PropertiesSEILXMLCommand2;
      if (sender is PropertiesSE) wPropertiesSE = sender as PropertiesSE;
      if (sender is PropertiesSchedule) wPropertiesSchedule = sender as PropertiesSchedule;
      if (sender is PropertiesScheduleLevel) wPropertiesScheduleLevel = sender as PropertiesScheduleLevel;
    }


  }
}
