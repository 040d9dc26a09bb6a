/*
 * A dialog for choosing a meeting attendee, with the choice left in the public person field after
 * the window closes. Each edit of the Attendee box runs a contact search through findContact,
 * converts the hits to sboPersonWPF entries and binds them to Liste1. Picking an entry closes the
 * dialog with that contact, OK builds a contact from the typed text, and Cancel closes without
 * setting person. The doNotSet flag keeps the list's own rebinding from counting as a user pick.
 */
#region

#region

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

#endregion

#endregion

namespace QuaviZo.sources
{
    /// <summary>
    /// Logique d'interaction pour specificOptions12V2SkypeAttendees.xaml
    /// </summary>
    public partial class specificOptions12V2SkypeAttendees : Window
    {
        /// <summary>
        /// Current search results, bound as Liste1's ItemsSource, so Liste1.SelectedIndex indexes
        /// straight into it.
        /// </summary>
        private List<sboPersonWPF> l = null;
        public App myApp;
        /// <summary>
        /// When true, a selection change in Liste1 is taken as the user's choice and closes the
        /// dialog.
        /// </summary>
        public bool doNotSet = false;

        /// <summary>
        /// Result read by the caller after Close; stays null after Cancel.
        /// </summary>
        public sboPersonWPF person = null;

        public specificOptions12V2SkypeAttendees()
        {
            l = null;
            myApp = Application.Current as App;
            InitializeComponent();
            Title = myApp.TELREVEX.getMessage(947);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            person = new sboPersonWPF();
            person.EmailAddress = Attendee.Text;
            person.Name = Attendee.Text;
            person.Uri = "sip:" + Attendee.Text;
            Close();
        }

        private void Attendee_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Searching is skipped until a UCWA authentication result exists.
                if (sbo.ucwaAuthenticationResult == null) return;
                if (Attendee.Text == "")
                {
                    doNotSet = false;
                    l = new List<sboPersonWPF>();
                    Liste1.ItemsSource = null;
                }
                else
                {
                    var search =
                        UcwaSfboConsole.UcwaSfbo.UcwaMyGroupMemberships.findContact(sbo.ucwaAuthenticationResult,
                            sbo.createUcwaAppsResults, sbo.ucwaApplicationsHost, Attendee.Text);
                    if (search != null && search.Count > 0)
                    {
                        l = new List<sboPersonWPF>();
                        for (var t = 0; t < search.Count; t++)
                        {
                            var p = new sboPersonWPF();
                            p.Name = search[t].Name;
                            p.Uri = search[t].Uri;
                            // Only the first email address of a contact is kept.
                            if (search[t].EmailAddresses != null) p.EmailAddress = search[t].EmailAddresses[0];
                            l.Add(p);
                        }

                        // Cleared while rebinding so selection events raised by the reset cannot
                        // close the dialog, then set again once SelectedIndex is -1.
                        doNotSet = false;
                        Liste1.ItemsSource = null;
                        Liste1.ItemsSource = l;
                        Liste1.SelectedIndex = -1;
                        doNotSet = true;
                    }
                    else
                    {
                        doNotSet = false;
                        Liste1.ItemsSource = null;
                        l = new List<sboPersonWPF>();
                    }
                }
            }
            catch (Exception ex)
            {
                // Search errors are only logged, and the dialog stays open.
                myApp.TELREVEX.AjouteDebug("Attendee_TextChanged exception:" + ex.Message);
            }
        }

        private void Liste1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (doNotSet)
                if (Liste1.SelectedIndex != -1)
                {
                    person = l[Liste1.SelectedIndex];
                    Close();
                }
        }
    }
}
