/*
 * Edits the whole everyWhereFTPParameters set in one window: the HTTP, FTP and HTTPS switches, the
 * FTP connection details, two free variables, two start/end time windows and the default upload
 * schedule held in evWDefaultParameters. The constructor fills the controls, using hourString for
 * the time windows and metParam for the schedule. clickOK reads them back with stringHour and
 * prendParam, sets com to 1 and closes, while Cancel leaves evp untouched. Times are stored as a
 * count of minutes and shown as hours and minutes, with 0 shown as an empty box. The schedule
 * packs a speed value and an interval into one integer, and seven day flags into a bit mask.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using QuaviZo;


namespace QuaviZo.sources
{
    /// <summary>
    /// EcranEveryWherePropertiesFTP
    /// </summary>
    public partial class EcranEveryWherePropertiesFTP : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        public App myApp;

        // true si le bouton OK a été cliqué
        public int com = 0;

        // résultat transmis par les cases de la boite de dialogue
        public string res = null;

        // evp
        everyWhereFTPParameters evp;

        // un constructeur
        public EcranEveryWherePropertiesFTP(everyWhereFTPParameters evp1)
        {
            myApp = System.Windows.Application.Current as App;
            evp=evp1;
            InitializeComponent();

            Title = myApp.TVT.getMessage(1307);
            // on remplit les champs
            activerHTTP.IsChecked = evp.ActivateHTTP;
            activerHTTP1.IsChecked = evp.chilkatMode;
            ActivateFTP.IsChecked = evp.ActivateFTP;
            ActivateHTTPS.IsChecked = evp.httpsValidation;
            ServerName.Text = evp.ServerName;
            FTPRoot.Text = evp.FTPRoot;
            userName.Text = evp.userName;
            userPassword.Password = evp.userPassword;
            PASVMode.IsChecked = evp.PASVMode;
            speedLimit.Text = evp.speedLimit.ToString();
            ProxyName.Text = evp.proxyName;
            VarU.IsChecked = evp.VarU;
            Var0.Text = evp.var0;
            Var1.Text = evp.var1;
            Debut.Text = hourString(evp.d1);
            Fin.Text = hourString(evp.f1);
            Debut1.Text = hourString(evp.d2);
            Fin1.Text = hourString(evp.f2);
            metParam(evp.evWDefaultParameters);
        }

        // convertit un temps (minutes) au format hh:mm
        public string metTemps(int num)
        {
            string s = "";
            if (num != 0)
            {
                int h = num / 60;
                int m = num % 60;
                s = String.Format("{0:D2}:{1:D2}", h, m);
            }
            return s;
        }

        // remplit les champs de la boite de dialogue à partir de la structure passée (par défaut)
        public void metParam(evWLevelParameter p)
        {
            time1.Text = metTemps(p.uploadTime1);
            time2.Text = metTemps(p.uploadTime2);
            time3.Text = metTemps(p.uploadTime3);
            time4.Text = metTemps(p.uploadTime4);
            // uploadEvery packs two numbers: the value divided by 4096 is the speed, and the low
            // 12 bits are the interval. For example, 12318 gives speedMb 3 and interval 30;
            // prendParam builds the value the opposite way.
            int d=p.uploadEvery;
            int speedMb=d/4096;
            d&=4095;
            // A zero interval or speed is shown as an empty box, which prendParam reads back as 0.
            if (d != 0)
            {
                every1.Text = d.ToString();
            } else
            {
                every1.Text = "";
            }
            if (speedMb != 0)
            {
                limitSpeed.Text = speedMb.ToString();
            }
            else
            {
                limitSpeed.Text = "";
            }
            
            if(p.daysNumber!=0)
            {
                daysNumber.Text = p.daysNumber.ToString();
            }
            else
            {
                daysNumber.Text = "";
            }
            
            every2.Text = metTemps(p.uploadEveryFrom);
            every3.Text = metTemps(p.uploadEveryTo);
            
            // Each of the seven bits from 1 to 64 ticks one forbid box; the boxes for cleared bits
            // keep the state the window was created with.
            if ((p.uploadForbid & 1) != 0) forbid1.IsChecked = true;
            if ((p.uploadForbid & 2) != 0) forbid2.IsChecked = true;
            if ((p.uploadForbid & 4) != 0) forbid3.IsChecked = true;
            if ((p.uploadForbid & 8) != 0) forbid4.IsChecked = true;
            if ((p.uploadForbid & 16) != 0) forbid5.IsChecked = true;
            if ((p.uploadForbid & 32) != 0) forbid6.IsChecked = true;
            if ((p.uploadForbid & 64) != 0) forbid7.IsChecked = true;
        }

        // prend un temps sous forme hh:mm => minute
        public int prendTemps(string s)
        {
            // Unlike stringHour, this returns 0 for text without a ':', as it does for empty or
            // unparseable text, because the catch keeps the initial 0. "2:15" gives 2*60+15 = 135.
            int minutes = 0;
            int hours = 0;

            try
            {
                int i = 0;
                if (s != "")
                {
                    i = s.IndexOf(':');
                    if (i != -1)
                    {
                        string temp = s.Substring(0, i);
                        s = s.Substring(i + 1);
                        minutes = Int32.Parse(temp);
                        hours = Int32.Parse(s);
                        minutes = minutes * 60 + hours;
                    }
                }

            }
            catch
            {

            }
            return minutes;
        }

        // prend les paramètres de la boite de dialogue
        public void prendParam(evWLevelParameter p)
        {
            p.uploadTime1=prendTemps(time1.Text);
            p.uploadTime2=prendTemps(time2.Text);
            p.uploadTime3=prendTemps(time3.Text);
            p.uploadTime4=prendTemps(time4.Text);
            int minutes = 0;
            int speedMb = 0;
            // Empty or non-numeric boxes leave 0 for the interval, the speed and daysNumber.
            if (every1.Text != "")
            {
                try
                {
                    minutes=Int32.Parse(every1.Text);
                }
                catch { }
            }
            if (limitSpeed.Text != "")
            {
                try {
                speedMb = Int32.Parse(limitSpeed.Text);
                } catch { }
            }

            p.daysNumber = 0;
            if (daysNumber.Text!="")
            {
                try
                {
                    p.daysNumber = Int32.Parse(daysNumber.Text); ;
                }
                catch { }
            }

            // The interval must stay below 4096 to survive the round trip through metParam, since
            // larger values spill into the speed part. For example, speed 3 and interval 30 store
            // 3*4096+30 = 12318.
            p.uploadEvery = speedMb * 4096 + minutes;
            p.uploadEveryFrom=prendTemps(every2.Text);
            p.uploadEveryTo=prendTemps(every3.Text);

            // Cleared first so that only the boxes ticked now count; forbid1 adds 1, each
            // following box doubles that, and forbid7 adds 64.
            p.uploadForbid = 0;
            if (forbid1.IsChecked==true) p.uploadForbid ++;
            if (forbid2.IsChecked==true) p.uploadForbid +=2;
            if (forbid3.IsChecked==true) p.uploadForbid +=4;
            if (forbid4.IsChecked==true) p.uploadForbid +=8;
            if (forbid5.IsChecked==true) p.uploadForbid +=16;
            if (forbid6.IsChecked==true) p.uploadForbid+=32;
            if (forbid7.IsChecked == true) p.uploadForbid += 64;

        }

        // int(minutes) => string (h:mm)
        public string hourString(int val)
        {
            // Minutes are padded but hours are not, so 90 gives "1:30" and 605 gives "10:05". Zero
            // gives an empty string, which stringHour turns back into 0.
            try
            {
                if (val != 0)
                {
                    int h = val / 60;
                    int m = val % 60;
                    string s = h.ToString() + ':' + m.ToString("00");
                    return s;
                }
            }
            catch { }
            return "";
        }

        // string (hh:mm) => int(minutes)
        public int stringHour(string t)
        {
            {
                // Text with a ':' is read as hours:minutes ("1:30" gives 90), and text without one
                // as whole hours ("2" gives 120). Empty, null or unparseable text gives 0 through
                // the catch.
                try
                {
                    // on cherche le ':'
                    int i = t.IndexOf(':');
                    if (i != -1)
                    {
                        string s = t.Substring(0, i);
                        t = t.Substring(i + 1);
                        int m = int.Parse(s);
                        int h = int.Parse(t);
                        int e = m * 60 + h;
                        return e;
                    }
                    else
                    {
                        return int.Parse(t)*60;
                    }
                }
                catch
                {
                    return 0;
                }
            }
        }

        // bouton OK
        private void clickOK(object sender, RoutedEventArgs e)
        {
            if (activerHTTP.IsChecked == true) evp.ActivateHTTP = true; else evp.ActivateHTTP = false;
            if (activerHTTP1.IsChecked == true) evp.chilkatMode = true; else evp.chilkatMode = false;
            if (ActivateFTP.IsChecked == true) evp.ActivateFTP = true; else evp.ActivateFTP = false;
            if (ActivateHTTPS.IsChecked == true) evp.httpsValidation = true; else evp.httpsValidation = false;
            // The server, root and user name are trimmed; the password and proxy are kept as
            // typed.
            evp.ServerName = ServerName.Text.Trim();
            evp.FTPRoot = FTPRoot.Text.Trim();
            evp.userName = userName.Text.Trim();
            evp.userPassword = userPassword.Password;
            if (PASVMode.IsChecked == true) evp.PASVMode = true; else evp.PASVMode = false;
            // Reset before parsing so that bad speed text ends up as 0 instead of the old value.
            evp.speedLimit = 0;
            try
            {
                evp.speedLimit = int.Parse(speedLimit.Text);
            }
            catch { }
            evp.proxyName = ProxyName.Text;

            if (VarU.IsChecked == true) evp.VarU = true; else evp.VarU = false;
            evp.var0 = Var0.Text;
            evp.var1 = Var1.Text;

            evp.d1=stringHour(Debut.Text);
            evp.f1 = stringHour(Fin.Text);
            evp.d2 = stringHour(Debut1.Text);
            evp.f2 = stringHour(Fin1.Text);

            // The schedule boxes are read into evp.evWDefaultParameters through prendParam before
            // com marks the dialog as accepted.
            prendParam(evp.evWDefaultParameters);
            com = 1;
            this.Close();
        }

        // bouton CANCEL
        private void clickCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
