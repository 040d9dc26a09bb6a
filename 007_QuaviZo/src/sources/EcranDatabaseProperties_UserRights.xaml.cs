/*
 * Builds an editable list of user rights from numbered application messages and, on OK, writes the
 * edited values back into the rights array of the user passed in. The constructor reads each
 * entry's order, type, counter and name from its message, and takes the entry's value from
 * User.rights at that counter. OK first zeroes the user's rights, then copies back every entry
 * that has a nonzero counter, and sets com to 1. The two profile buttons open a chooser, reset
 * every entry to 0, and then set to -1 each entry whose counter appears in the comma-separated
 * string the chooser returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace QuaviZo.sources
{
	/// <summary>
	/// Interaction logic for EcranDatabaseProperties_UserRights.xaml
	/// </summary>
	public partial class EcranDatabaseProperties_UserRights : Window
	{
		public TVTUserRights User = null;
		public int com = 0;

		public App myApp;

		public RensRightsListe mRensRightsListe;

		public EcranDatabaseProperties_UserRights(ref TVTUserRights user)
		{
			myApp = Application.Current as App;
			User = user;
			InitializeComponent();
			this.Title = myApp.TVT.getMessage(488);
			mRensRightsListe = new RensRightsListe();
			// Message 999 holds the number of entries to read, and entry i is read from message
			// 1000 + i; int.Parse throws if message 999 is not a number.
			int max = int.Parse(myApp.TVT.getMessage(999));
			for (int i = 0; i < max; i++)
			{
				int order = 0;
				int compteur = 0;
				int type = 0;
				String name = "";
				try
				{
					// Example: "3,1,42,Delete" gives order 3, type 1, counter 42 and name
					// "Delete". When a comma is missing, the later fields stay 0 and the rest of
					// the text becomes the name. A parse error is logged and the entry is still
					// added with the fields parsed so far.
					name = myApp.TVT.getMessage(1000 + i);
					int x = name.IndexOf(',');
					if (x != -1)
					{
						String sx = name.Substring(0, x);
						name = name.Substring(x + 1);
						order = int.Parse(sx);

						x = name.IndexOf(',');
						if (x != -1)
						{
							sx = name.Substring(0, x);
							name = name.Substring(x + 1);
							type = int.Parse(sx);

							x = name.IndexOf(',');
							if (x != -1)
							{
								sx = name.Substring(0, x);
								name = name.Substring(x + 1);
								compteur = int.Parse(sx);
							}
						}
					}
				}
				catch (Exception ee)
				{
					myApp.TVT.AjouteDebug("EcranDatabaseProperties_UserRights: " + ee.Message);
				}

				RensRights mRensRights = new RensRights();
				mRensRights._Nom = name;
				mRensRights._compteur = compteur;
				mRensRights._order = order;
				mRensRights._type = type;
				// An entry whose counter stayed 0 reads User.rights[0], but OK never writes that
				// slot back.
				mRensRights._val = User.rights[compteur];
				mRensRightsListe._m_RensRights.Add(mRensRights);
			}
			Liste1.ItemsSource = mRensRightsListe._m_RensRights;
		}

		private void clickCancel(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void clickOK(object sender, RoutedEventArgs e)
		{
			// Slots 0 to 459 are cleared first, so a right that no entry covers ends up 0 instead
			// of keeping its old value.
			for (int i = 0; i < 460; i++) User.rights[i] = 0;

			int j = mRensRightsListe._m_RensRights.Count;
			if (j > 0)
			{
				for (int i = 0; i < j; i++)
				{
					RensRights r = mRensRightsListe._m_RensRights[i];
					// A counter of 0 marks an entry with no right slot, so the entry is skipped.
					if (r._compteur != 0)
					{
						User.rights[r._compteur] = r._val;
					}
				}
			}

			// com = 1 tells the caller that OK was chosen; Cancel leaves com at 0 and User.rights
			// unchanged.
			com = 1;
			Close();
		}

		private void clickClear(object sender, RoutedEventArgs e)
		{

		}

		private void clickChooseProfile(object sender, RoutedEventArgs e)
		{
			choixUsersProfile mChoixUsersProfile = new choixUsersProfile();
			mChoixUsersProfile.Owner = Application.Current.MainWindow;
			mChoixUsersProfile.ShowDialog();
			// A null com means no profile was chosen, and the list is left as it was.
			if (mChoixUsersProfile.com != null)
			{
				TVTUserProfile x = mChoixUsersProfile.com;

				int j = 0;
				string s = "";

				string st = x._srights;

				for (int i = 0; i < mRensRightsListe.m_RensRights.Count; i++)
				{
					RensRights mRensRights = mRensRightsListe.m_RensRights[i];
					mRensRights.val = 0;
				}
				// Example: "5,12,7" sets the first entry with counter 5, 12 and 7 to -1. Numbers
				// outside 1 to 459 are ignored, and a token that is not a number makes int.Parse
				// throw.
				while (st != "")
				{
					j = st.IndexOf(',');
					if (j != -1)
					{
						s = st.Substring(0, j);
						st = st.Substring(j + 1);
					}
					else
					{
						s = st;
						st = "";
					}
					int num = int.Parse(s);
					if ((num > 0) && (num < 460))
					{
						if ((mRensRightsListe.m_RensRights != null) && (mRensRightsListe.m_RensRights.Count > 0))
							for (int i = 0; i < mRensRightsListe.m_RensRights.Count; i++)
							{
								RensRights mRensRights = mRensRightsListe.m_RensRights[i];
								if (mRensRights._compteur == num)
								{
									mRensRights.val = -1;
									break;
								}
							}
					}
				}


			}
		}

		private void clickClearAll(object sender, RoutedEventArgs e)
		{
			// Only the values in the list are reset here; User.rights changes only when OK is
			// clicked.
			if ((mRensRightsListe.m_RensRights != null) && (mRensRightsListe.m_RensRights.Count > 0))
				for (int i = 0; i < mRensRightsListe.m_RensRights.Count; i++)
				{
					RensRights mRensRights = mRensRightsListe.m_RensRights[i];
					mRensRights.val = 0;
				}
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{

			// Collects the counters whose value is -1 into a comma-separated string, for example
			// "5,12", and passes it to the dialog.
			String sOld = "";
			int max = mRensRightsListe._m_RensRights.Count;
			if (max > 0)
			{
				for (int i = 0; i < max; i++)
				{
					RensRights r = mRensRightsListe._m_RensRights[i];
					if (r._compteur != 0)
					{
						if (r._val == -1)
						{
							if (sOld == "") sOld = r._compteur.ToString();
							else sOld = sOld + "," + r._compteur.ToString();
						}
					}
				}
			}

			choixUsersProfilePersonalise mChoixUsersProfile = new choixUsersProfilePersonalise(sOld);
			mChoixUsersProfile.Owner = Application.Current.MainWindow;
			mChoixUsersProfile.ShowDialog();
			if (mChoixUsersProfile.com != null)
			{
				TVTUserProfilePersonalise x = mChoixUsersProfile.com;

				int j = 0;
				string s = "";

				string st = x.Profile;

				for (int i = 0; i < mRensRightsListe.m_RensRights.Count; i++)
				{
					RensRights mRensRights = mRensRightsListe.m_RensRights[i];
					mRensRights.val = 0;
				}
				// The returned Profile is parsed the same way as the _srights string in
				// clickChooseProfile.
				while (st != "")
				{
					j = st.IndexOf(',');
					if (j != -1)
					{
						s = st.Substring(0, j);
						st = st.Substring(j + 1);
					}
					else
					{
						s = st;
						st = "";
					}
					int num = int.Parse(s);
					if ((num > 0) && (num < 460))
					{
						if ((mRensRightsListe.m_RensRights != null) && (mRensRightsListe.m_RensRights.Count > 0))
							for (int i = 0; i < mRensRightsListe.m_RensRights.Count; i++)
							{
								RensRights mRensRights = mRensRightsListe.m_RensRights[i];
								if (mRensRights._compteur == num)
								{
									mRensRights.val = -1;
									break;
								}
							}
					}
				}



			}
		}
	}
}
