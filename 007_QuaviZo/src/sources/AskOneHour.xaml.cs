using System.Windows;
using System;
using System.Windows.Input;

namespace QuaviZo.sources
{
	public partial class AskOneHour: Window
	{
		// NOTE: normally when implementing a (modal) AskXxx window with WPF, you would
		// set the Dialog's DialogResult property instead of making use
		// of a local result field (as done in this example), but careful reading of the MSDN
		// documentation did not reveal any impediments to the current approach.
		public DateTime res;
		public App myApp;

		//=== 0 bad time format   1 ok
		public int com = 0;
		public int myMode = 0;

		public DateTime dt;

		public bool Mode = false;
		public bool ModeDebut = false;

		public AskOneHour(string windowTitle, DateTime dt1, bool mode, bool modeDebut)
		{
			// The as cast leaves myApp null when the running application is not an App.
			myApp = Application.Current as App;
			Mode = mode;
			ModeDebut = modeDebut;
			// Copy dt before InitializeComponent so a click always finds the date to build on.
			dt = dt1;
			InitializeComponent();
			this.Title = windowTitle;
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			this.UpdateLayout();
		}

		/// <summary>
		/// The preview event runs before the focused button sees the key, so Escape closes the
		/// window wherever the focus is, and com stays 0.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);
			if (e.Key == Key.Escape) {
				Close();
			}
		}

		private void fermer(System.Object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void keyDown(System.Object sender, System.Windows.Input.KeyEventArgs e)
		{

		}


		private void click(int h, int mode)
		{
			// With mode 1 the result keeps the day, minutes and seconds of dt and replaces only the hour, so
			// 09:25:40.500 with h 14 gives 14:25:40 on the same day. With mode 0 h replaces only the minutes.
			// Milliseconds are dropped and Kind becomes Unspecified. h must be 0 to 23 (mode 1) or 0 to 59
			// (mode 0), or the DateTime constructor throws.
			res = mode == 0
				? new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, h, dt.Second)
				: new DateTime(dt.Year, dt.Month, dt.Day, h, dt.Minute, dt.Second);
			// Set only here, so com is 1 only after a grid button. Escape and the close button
			// leave it at 0 and leave res at its default value, so callers must check com before
			// reading res.
			com = 1;
			Close();

		}
		private void T0(System.Object sender, RoutedEventArgs e)
		{
			click(0, 1);
		}

		private void T1(System.Object sender, RoutedEventArgs e)
		{
			click(1, 1);
		}
		private void T2(System.Object sender, RoutedEventArgs e)
		{
			click(2, 1);
		}
		private void T3(System.Object sender, RoutedEventArgs e)
		{
			click(3, 1);
		}
		private void T4(System.Object sender, RoutedEventArgs e)
		{
			click(4, 1);
		}

		private void T5(System.Object sender, RoutedEventArgs e)
		{
			click(5, 1);
		}
		private void T6(System.Object sender, RoutedEventArgs e)
		{
			click(6, 1);
		}

		private void T7(System.Object sender, RoutedEventArgs e)
		{
			click(7, 1);
		}

		private void T8(System.Object sender, RoutedEventArgs e)
		{
			click(8, 1);
		}

		private void T9(System.Object sender, RoutedEventArgs e)
		{
			click(9, 1);
		}

		private void T10(System.Object sender, RoutedEventArgs e)
		{
			click(10, 1);
		}

		private void T11(System.Object sender, RoutedEventArgs e)
		{
			click(11, 1);
		}

		private void T12(System.Object sender, RoutedEventArgs e)
		{
			click(12, 1);
		}

		private void T13(System.Object sender, RoutedEventArgs e)
		{
			click(13, 1);
		}

		private void T14(System.Object sender, RoutedEventArgs e)
		{
			click(14, 1);
		}

		private void T15(System.Object sender, RoutedEventArgs e)
		{
			click(15, 1);
		}

		private void T16(System.Object sender, RoutedEventArgs e)
		{
			click(16, 1);
		}

		private void T17(System.Object sender, RoutedEventArgs e)
		{
			click(17, 1);
		}

		private void T18(System.Object sender, RoutedEventArgs e)
		{
			click(18, 1);
		}

		private void T19(System.Object sender, RoutedEventArgs e)
		{
			click(19, 1);
		}

		private void T20(System.Object sender, RoutedEventArgs e)
		{
			click(20, 1);
		}

		private void T21(System.Object sender, RoutedEventArgs e)
		{
			click(21, 1);
		}

		private void T22(System.Object sender, RoutedEventArgs e)
		{
			click(22, 1);
		}

		private void T23(System.Object sender, RoutedEventArgs e)
		{
			click(23, 1);
		}
		private void T00m(System.Object sender, RoutedEventArgs e)
		{
			click(0, 0);
		}

		private void T10m(System.Object sender, RoutedEventArgs e)
		{
			click(10, 0);
		}
		private void T15m(System.Object sender, RoutedEventArgs e)
		{
			click(15, 0);
		}



		private void T20m(System.Object sender, RoutedEventArgs e)
		{
			click(20, 0);
		}

		private void T30m(System.Object sender, RoutedEventArgs e)
		{
			click(30, 0);
		}

		private void T40m(System.Object sender, RoutedEventArgs e)
		{
			click(40, 0);
		}

		private void T45m(System.Object sender, RoutedEventArgs e)
		{
			click(45, 0);
		}

		private void T50m(System.Object sender, RoutedEventArgs e)
		{
			click(50, 0);
		}
	}
}
