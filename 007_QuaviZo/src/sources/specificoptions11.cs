/*
 * Edits the resFlags bits and six size fields of a passed ScheduleLevels: onLoaded fills the radio
 * buttons, check box and text boxes from it, and OK writes them back and sets com to 1 before
 * closing.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
	/// <summary>
	/// Logique d'interaction pour specificOptions11.xaml
	/// </summary>
	public partial class specificOptions11 : Window
	{

		public App myApp;
		public int com = 0;
		public ScheduleLevels SL = null;
		public TELREVEXPublishParams p;
		
		public specificOptions11(ScheduleLevels SL1)
		{

			myApp = System.Windows.Application.Current as App;
			SL=SL1;
			InitializeComponent();

    		this.Title=myApp.TELREVEX.getMessage(1971);
			this.DataContext = this;
				
		}
		
		private void onLoaded(object sender, RoutedEventArgs e){
		
			// Bits 2, 4 and 8 are tested in that order, so only the first one set selects its
			// radio button. With none set, modePaysage is checked. Bit 1 drives checkBox1 on its
			// own.
			if((SL.resFlags & 2)!=0)modePortrait.IsChecked=true;else
			if((SL.resFlags & 4)!=0)modePortrait1.IsChecked=true;else
			if((SL.resFlags & 8)!=0)modePortrait2.IsChecked=true;else
			modePaysage.IsChecked=true;
			
			if((SL.resFlags & 1)!=0)checkBox1.IsChecked=true;
			
			// A zero field leaves its box as designed rather than showing 0.
			if(SL.scrx != 0)scrx.Text = SL.scrx.ToString();
			if(SL.scry != 0)scry.Text = SL.scry.ToString();
			if(SL.resDx != 0)Dx.Text = SL.resDx.ToString();
			if(SL.resDy != 0)Dy.Text = SL.resDy.ToString();
			if(SL.resTx != 0)Tx.Text = SL.resTx.ToString();
			if(SL.resTy != 0)Ty.Text = SL.resTy.ToString();
			
		}
		
		private void clickCancel(object sender, RoutedEventArgs e){
            
			Close();
			
		}
		
		private void clickOK(object sender, RoutedEventArgs e){

			com = 1;
			
			// Flags are rebuilt from zero, e.g. checkBox1 and modePortrait1 checked give 1+4 = 5.
			SL.resFlags = 0;
			if(checkBox1.IsChecked == true)SL.resFlags += 1;
			if(modePortrait.IsChecked == true)SL.resFlags += 2;
			if(modePortrait1.IsChecked == true)SL.resFlags += 4;
			if(modePortrait2.IsChecked == true)SL.resFlags += 8;
			
			// Each field is reset to 0 first, so text int.Parse rejects, such as empty or "12a",
			// is saved as 0.
			SL.scrx=0;
			try{SL.scrx = int.Parse(scrx.Text);}catch{}
			
			SL.scry=0;
			try{SL.scry = int.Parse(scry.Text);}catch{}
			
			SL.resDx=0;
			try{SL.resDx = int.Parse(Dx.Text);}catch{}
			
			SL.resDy=0;
			try{SL.resDy = int.Parse(Dy.Text);}catch{}
			
			SL.resTx=0;
			try{SL.resTx = int.Parse(Tx.Text);}catch{}
			
			SL.resTy=0;
			try{SL.resTy = int.Parse(Ty.Text);}catch{}
			
			Close();
			
		}
	}
}
