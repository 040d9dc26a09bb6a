/*
 * Edits a group of option flags and three text settings held in the application's shared tvto
 * buffers. Checkboxes option1 to option11 map to bits 0 to 10 of bufVX[9], and three text boxes
 * map to bufSX[2], bufSX1[1] and bufSX[3]. The constructor loads these values, OK writes them all
 * back and saves them through sauveOptions before closing, and Cancel closes without writing
 * anything.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace QuaviZo.sources
{
	public partial class specificOptions1 : Window
	{
		public App myApp;
		public int com = 0;

		public specificOptions1()
		{
			myApp = Application.Current as App;
			InitializeComponent();

			this.Title = myApp.TVT.getMessage(947);

			// Each box is ticked only when its bit is set; a clear bit leaves the box in the state
			// it was given by the markup.
			bool b;
			b = myApp.getBitFromValue(myApp.TVT.tvt.tvto.bufVX[9], 0);
			if (b == true) this.option1.IsChecked = true;
			b = myApp.getBitFromValue(myApp.TVT.tvt.tvto.bufVX[9], 1);
			if (b == true) this.option2.IsChecked = true;
			this.uncDiff.Text = myApp.TVT.tvt.tvto.bufSX[2];
			this.nomDiff.Text = myApp.TVT.tvt.tvto.bufSX1[1];
			this.lowResExtension.Text = myApp.TVT.tvt.tvto.bufSX[3];

			b = myApp.getBitFromValue(myApp.TVT.tvt.tvto.bufVX[9], 2);
			if (b == true) this.option3.IsChecked = true;
			b = myApp.getBitFromValue(myApp.TVT.tvt.tvto.bufVX[9], 3);
			if (b == true) this.option4.IsChecked = true;
			b = myApp.getBitFromValue(myApp.TVT.tvt.tvto.bufVX[9], 4);
			if (b == true) this.option5.IsChecked = true;
			b = myApp.getBitFromValue(myApp.TVT.tvt.tvto.bufVX[9], 5);
			if (b == true) this.option6.IsChecked = true;
			b = myApp.getBitFromValue(myApp.TVT.tvt.tvto.bufVX[9], 6);
			if (b == true) this.option7.IsChecked = true;
			b = myApp.getBitFromValue(myApp.TVT.tvt.tvto.bufVX[9], 7);
			if (b == true) this.option8.IsChecked = true;
			b = myApp.getBitFromValue(myApp.TVT.tvt.tvto.bufVX[9], 8);
			if (b == true) this.option9.IsChecked = true;
			b = myApp.getBitFromValue(myApp.TVT.tvt.tvto.bufVX[9], 9);
			if (b == true) this.option10.IsChecked = true;
			b = myApp.getBitFromValue(myApp.TVT.tvt.tvto.bufVX[9], 10);
			if (b == true) this.option11.IsChecked = true;
		}

		private void clickCancel(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Writes each checkbox back into bufVX[9] through setValueFromBit, passing the current
		/// value and one bit index, with optionN going to bit N-1. An unticked or indeterminate box
		/// writes false, because only IsChecked == true counts.
		/// </summary>
		private void clickOK()
		{
			bool b=false;

			if (this.option1.IsChecked == true) b = true;
			myApp.TVT.tvt.tvto.bufVX[9] = myApp.setValueFromBit(myApp.TVT.tvt.tvto.bufVX[9], 0, b);
			if (this.option2.IsChecked == true) b = true; else b = false;
			myApp.TVT.tvt.tvto.bufVX[9] = myApp.setValueFromBit(myApp.TVT.tvt.tvto.bufVX[9], 1, b);
			// The text boxes are stored as typed, including empty text.
			myApp.TVT.tvt.tvto.bufSX[2] = this.uncDiff.Text;
			myApp.TVT.tvt.tvto.bufSX1[1] = this.nomDiff.Text;
			myApp.TVT.tvt.tvto.bufSX[3] = this.lowResExtension.Text;

			if (this.option3.IsChecked == true) b = true; else b = false;
			myApp.TVT.tvt.tvto.bufVX[9] = myApp.setValueFromBit(myApp.TVT.tvt.tvto.bufVX[9], 2, b);
			if (this.option4.IsChecked == true) b = true; else b = false;
			myApp.TVT.tvt.tvto.bufVX[9] = myApp.setValueFromBit(myApp.TVT.tvt.tvto.bufVX[9], 3, b);
			if (this.option5.IsChecked == true) b = true; else b = false;
			myApp.TVT.tvt.tvto.bufVX[9] = myApp.setValueFromBit(myApp.TVT.tvt.tvto.bufVX[9], 4, b);
			if (this.option6.IsChecked == true) b = true; else b = false;
			myApp.TVT.tvt.tvto.bufVX[9] = myApp.setValueFromBit(myApp.TVT.tvt.tvto.bufVX[9], 5, b);
			if (this.option7.IsChecked == true) b = true; else b = false;
			myApp.TVT.tvt.tvto.bufVX[9] = myApp.setValueFromBit(myApp.TVT.tvt.tvto.bufVX[9], 6, b);
			if (this.option8.IsChecked == true) b = true; else b = false;
			myApp.TVT.tvt.tvto.bufVX[9] = myApp.setValueFromBit(myApp.TVT.tvt.tvto.bufVX[9], 7, b);
			if (this.option9.IsChecked == true) b = true; else b = false;
			myApp.TVT.tvt.tvto.bufVX[9] = myApp.setValueFromBit(myApp.TVT.tvt.tvto.bufVX[9], 8, b);
			if (this.option10.IsChecked == true) b = true; else b = false;
			myApp.TVT.tvt.tvto.bufVX[9] = myApp.setValueFromBit(myApp.TVT.tvt.tvto.bufVX[9], 9, b);
			if (this.option11.IsChecked == true) b = true; else b = false;
			myApp.TVT.tvt.tvto.bufVX[9] = myApp.setValueFromBit(myApp.TVT.tvt.tvto.bufVX[9], 10, b);

			// The edited values are saved here; closing through Cancel leaves the buffers as they
			// were.
			myApp.sauveOptions();

		}


		private void clickOK(object sender, RoutedEventArgs e)
		{
			// Values are stored and saved before the window closes.
			clickOK();
			Close();
		}

	}
}
