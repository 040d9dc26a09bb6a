/*
 * Edits the booking sources of one configuration: each source is a calendar account (Exchange,
 * Office 365 or Google, chosen by its mode) with buildings, rooms and sensors under it. The
 * constructor loads the sources from the App into Liste1 and hides every provider-specific
 * control. When a source is picked, metInfos fills its fields, shows the controls of its calendar
 * type and loads its buildings. Picking a room in Liste2 first writes the previous room's fields
 * back through putModifs1, so edits survive a change of selection. A dispatcher timer re-reads the
 * current building's sensors and sends a test command. The cur* fields hold the current selection
 * at each level, and the doNotUpdate flags each suppress one selection event while a list is
 * rebuilt in code.
 */
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    public partial class specificOptions12V2 : Window
    {
        /// <summary>
        /// The running App, read in the constructor; data loading, encryption, decryption and bit
        /// tests all go through it.
        /// </summary>
        public App myApp;

        /// <summary>
        /// Path of config.xml under the App's local directory. The import button is shown only when
        /// this file exists on the server.
        /// </summary>
        string filename;
        private const string TenantID = "00000000-0000-0000-0000-000000000000";
        private const string ClientID = "00000000-0000-0000-0000-000000000000";
        private const string ClientSecret = "<client-secret>";
        private const string AgentName = "My Agent Name";


        public int com = 0;
        /// <summary>
        /// The source selected in Liste1, set by metInfos. While it is null, the token, import and
        /// test handlers return without doing anything.
        /// </summary>
        TELREVEXBookingElt curGroup = null;
        /// <summary>
        /// The building whose rooms and sensors are shown. updateINfos does nothing while it is
        /// null.
        /// </summary>
        Batiment curSite = null;
        /// <summary>
        /// The room being edited. putModifs1 writes the room fields into it, so it must still point
        /// to the old room until those edits have been kept.
        /// </summary>
        Room curGroup1 = null;
        /// <summary>
        /// The current entries of the two sensor lists (capteurListe and capteurListeIPX); the
        /// constructor resets both to null.
        /// </summary>
        capteur curGroupCapteur = null;
        capteur curGroupCapteurIPX = null;
        /// <summary>
        /// Holds the booking elements that the constructor binds to Liste1, so the list and this
        /// object share the same List.
        /// </summary>
        TELREVEXBookingParam p = null;
        /// <summary>
        /// One-shot suppression flags. Liste2_SelectionChanged, for example, skips exactly one
        /// event while doNotUpdate2 is true and clears the flag as it does so.
        /// </summary>
        public bool doNotUpdate1 = false;
        public bool doNotUpdate2 = false;
        public bool doNotUpdateCapteur = false;
        public bool doNotUpdateCapteurIPX = false;
        public bool doNotUpdateBat = false;
        public bool canSelectionChange = false;
        /// <summary>
        /// Refresh timer; messageTimer_Tick stops it during the work and restarts it afterwards, so
        /// each interval counts from the end of the previous refresh.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer messageTimer = null;
        /// <summary>
        /// Configuration number given to the constructor and passed on when loading the elements;
        /// any value other than 0 hides the new and delete buttons.
        /// </summary>
        public int numConfig = 0;
        /// <summary>
        /// Set to true by the constructor and to false as soon as metInfos runs for the first time.
        /// </summary>
        public bool firstTime = true;
        /// <summary>
        /// Domotic server state, from -1 to 2; metVisibiliteStatutWall shows image index state + 1,
        /// so -1 shows the first (blue) image.
        /// </summary>
        public int statutDomoticServer = -1;
        /// <summary>
        /// The constructor's mode1. When it is 1, elements are limited to the user's starting level
        /// and an active one is preselected.
        /// </summary>
        public int mode = 0;
        /// <summary>
        /// Param2 and Param6 of the source as they were when metInfos displayed it, kept so later
        /// code can compare against them.
        /// </summary>
        public string oldParam2 = "";
        public string oldParam6 = "";
        /// <summary>
        /// True while the constructor is still filling Liste1; it becomes false once the list is
        /// bound and any preselection is done.
        /// </summary>
        public bool firstTime1 = true;
        /// <summary>
        /// French display labels bound to timeZoneCombo. Their order must match timezoneIds,
        /// because a combo index is stored as btimezoneId = index + 1 (metInfos selects btimezoneId
        /// - 1, so id 1 is Hawaii and 0 leaves nothing selected).
        /// </summary>
        public List<String> timezones = new List<String> {
                "(UTC-10:00) Hawaii",
                "(UTC-10:00) Îles Aléoutiennes",
                "(UTC-09:30) Îles Marquises",
                "(UTC-09:00) Alaska",
                "(UTC-08:00) Basse Californie",
                "(UTC-08:00) Pacifique (É.-U. et Canada)",
                "(UTC-07:00) Arizona",
                "(UTC-07:00) Chihuahua, La Paz, Mazatlan",
                "(UTC-07:00) Montagnes Rocheuses (É.-U. et Canada)",
                "(UTC-07:00) Yukon",
                "(UTC-06:00) Amérique centrale",
                "(UTC-06:00) Centre (É.-U. et Canada)",
                "(UTC-06:00) Guadalajara, Mexico, Monterrey",
                "(UTC-06:00) Saskatchewan",
                "(UTC-06:00) Île de Pâques",
                "(UTC-05:00) Bogota, Lima, Quito, Rio Branco",
                "(UTC-05:00) Chetumal",
                "(UTC-05:00) Est (É.-U. et Canada)",
                "(UTC-05:00) Havane (La)",
                "(UTC-05:00) Haïti",
                "(UTC-05:00) Indiana (Est)",
                "(UTC-05:00) Îles Turques-et-Caïques",
                "(UTC-04:00) Asunción",
                "(UTC-04:00) Caracas",
                "(UTC-04:00) Cuiaba",
                "(UTC-04:00) Georgetown, La Paz, Manaus, San Juan",
                "(UTC-04:00) Heure Atlantique (Canada)",
                "(UTC-04:00) Santiago",
                "(UTC-03:30) Terre-Neuve-et-Labrador",
                "(UTC-03:00) Araguaína",
                "(UTC-03:00) Brasilia",
                "(UTC-03:00) Buenos Aires",
                "(UTC-03:00) Cayenne, Fortaleza",
                "(UTC-03:00) Groenland",
                "(UTC-03:00) Montevideo",
                "(UTC-03:00) Punta Arenas",
                "(UTC-03:00) Saint-Pierre-et-Miquelon",
                "(UTC-03:00) Salvador",
                "(UTC-02:00) Centre-Atlantique - Ancien",
                "(UTC-01:00) Les Açores",
                "(UTC-01:00) Îles de Cabo Verde",
                "(UTC+00:00) Dublin, Édimbourg, Lisbonne, Londres",
                "(UTC+00:00) Monrovia, Reykjavik",
                "(UTC+00:00) São Tomé",
                "(UTC+01:00) Casablanca",
                "(UTC+01:00) Afrique centrale - Ouest",
                "(UTC+01:00) Amsterdam, Berlin, Berne, Rome, Stockholm, Vienne",
                "(UTC+01:00) Belgrade, Bratislava, Budapest, Ljubljana, Prague",
                "(UTC+01:00) Bruxelles, Copenhague, Madrid, Paris",
                "(UTC+01:00) Sarajevo, Skopje, Varsovie, Zagreb",
                "(UTC+02:00) Amman",
                "(UTC+02:00) Athènes, Bucarest",
                "(UTC+02:00) Beyrouth",
                "(UTC+02:00) Chisinau",
                "(UTC+02:00) Damas",
                "(UTC+02:00) Gaza, Hébron",
                "(UTC+02:00) Harare, Pretoria",
                "(UTC+02:00) Helsinki, Kiev, Riga, Sofia, Tallinn, Vilnius",
                "(UTC+02:00) Juba",
                "(UTC+02:00) Jérusalem",
                "(UTC+02:00) Kaliningrad",
                "(UTC+02:00) Khartoum",
                "(UTC+02:00) Le Caire",
                "(UTC+02:00) Tripoli",
                "(UTC+02:00) Windhoek",
                "(UTC+03:00) Bagdad",
                "(UTC+03:00) Istanbul",
                "(UTC+03:00) Koweït, Riyad",
                "(UTC+03:00) Minsk",
                "(UTC+03:00) Moscou, Saint-Pétersbourg",
                "(UTC+03:00) Nairobi",
                "(UTC+03:00) Volgograd",
                "(UTC+03:30) Téhéran",
                "(UTC+04:00) Abu Dhabi, Muscat",
                "(UTC+04:00) Astrakhan, Oulianovsk",
                "(UTC+04:00) Bakou",
                "(UTC+04:00) Erevan",
                "(UTC+04:00) Izhevsk, Samara",
                "(UTC+04:00) Port Louis",
                "(UTC+04:00) Saratov",
                "(UTC+04:00) Tbilissi",
                "(UTC+04:30) Kaboul",
                "(UTC+05:00) Achgabat, Tachkent",
                "(UTC+05:00) Iekaterinbourg",
                "(UTC+05:00) Islamabad, Karachi",
                "(UTC+05:00) Kyzylorda",
                "(UTC+05:30) Chennai, Kolkata, Mumbai, New Delhi",
                "(UTC+05:30) Sri Jayawardenepura",
                "(UTC+05:45) Katmandou",
                "(UTC+06:00) Astana",
                "(UTC+06:00) Dhaka",
                "(UTC+06:00) Omsk",
                "(UTC+06:30) Rangoon",
                "(UTC+07:00) Bangkok, Hanoi, Djakarta",
                "(UTC+07:00) Barnaoul, Gorno-Altaïsk",
                "(UTC+07:00) Hovd",
                "(UTC+07:00) Krasnoïarsk",
                "(UTC+07:00) Novossibirsk",
                "(UTC+07:00) Tomsk",
                "(UTC+08:00) Beijing, Chongqing, Hong Kong (R.A.S.), Urumqi",
                "(UTC+08:00) Irkoutsk",
                "(UTC+08:00) Kuala Lumpur, Singapour",
                "(UTC+08:00) Oulan-Bator",
                "(UTC+08:00) Perth",
                "(UTC+08:00) Taipei",
                "(UTC+08:45) Eucla",
                "(UTC+09:00) Chita",
                "(UTC+09:00) Iakoutsk",
                "(UTC+09:00) Osaka, Sapporo, Tokyo",
                "(UTC+09:00) Pyongyang",
                "(UTC+09:00) Séoul",
                "(UTC+09:30) Adélaïde",
                "(UTC+09:30) Darwin",
                "(UTC+10:00) Brisbane",
                "(UTC+10:00) Canberra, Melbourne, Sydney",
                "(UTC+10:00) Guam, Port Moresby",
                "(UTC+10:00) Hobart",
                "(UTC+10:00) Vladivostok",
                "(UTC+10:30) Île Lord Howe",
                "(UTC+11:00) Chokurdakh",
                "(UTC+11:00) Magadan",
                "(UTC+11:00) Sakhaline",
                "(UTC+11:00) Île Bougainville",
                "(UTC+11:00) Île Norfolk",
                "(UTC+11:00) Îles Salomon, Nouvelle-Calédonie",
                "(UTC+12:00) Anadyr, Petropavlovsk-Kamtchatski",
                "(UTC+12:00) Auckland, Wellington",
                "(UTC+12:00) Fidji",
                "(UTC+12:00) Petropavlovsk-Kamchatsky - Ancien",
                "(UTC+12:45) Îles Chatham",
                "(UTC+13:00) Nuku’alofa",
                "(UTC+13:00) Samoa",
                "(UTC+14:00) Kiritimati, Île",
                "(UTC+00:00) Greenwich Standard Time"
            };

        /// <summary>
        /// Windows time zone ids, in the same order as timezones, so timezoneIds[i] names the zone
        /// of the label timezones[i]. Ids of this form are what TimeZoneInfo.FindSystemTimeZoneById
        /// accepts on Windows.
        /// </summary>
        public List<String> timezoneIds = new List<String>
            {
                "Hawaiian Standard Time", // (UTC-10:00) Hawaii
    "Aleutian Standard Time", // (UTC-10:00) Îles Aléoutiennes
    "Marquesas Standard Time", // (UTC-09:30) Îles Marquises
    "Alaskan Standard Time", // (UTC-09:00) Alaska
    "Pacific Standard Time (Mexico)", // (UTC-08:00) Basse Californie
    "Pacific Standard Time", // (UTC-08:00) Pacifique (É.-U. et Canada)
    "US Mountain Standard Time", // (UTC-07:00) Arizona
    "Mountain Standard Time (Mexico)", // (UTC-07:00) Chihuahua, La Paz, Mazatlan
    "Mountain Standard Time", // (UTC-07:00) Montagnes Rocheuses (É.-U. et Canada)
    "Yukon Standard Time", // (UTC-07:00) Yukon
    "Central America Standard Time", // (UTC-06:00) Amérique centrale
    "Central Standard Time", // (UTC-06:00) Centre (É.-U. et Canada)
    "Central Standard Time (Mexico)", // (UTC-06:00) Guadalajara, Mexico, Monterrey
    "Canada Central Standard Time", // (UTC-06:00) Saskatchewan
    "Easter Island Standard Time", // (UTC-06:00) Île de Pâques
    "SA Pacific Standard Time", // (UTC-05:00) Bogota, Lima, Quito, Rio Branco
    "Eastern Standard Time (Mexico)", // (UTC-05:00) Chetumal
    "Eastern Standard Time", // (UTC-05:00) Est (É.-U. et Canada)
    "Cuba Standard Time", // (UTC-05:00) Havane (La)
    "Haiti Standard Time", // (UTC-05:00) Haïti
    "US Eastern Standard Time", // (UTC-05:00) Indiana (Est)
    "Turks And Caicos Standard Time", // (UTC-05:00) Îles Turques-et-Caïques
    "Paraguay Standard Time", // (UTC-04:00) Asunción
    "Venezuela Standard Time", // (UTC-04:00) Caracas
    "Central Brazilian Standard Time", // (UTC-04:00) Cuiaba
    "SA Western Standard Time", // (UTC-04:00) Georgetown, La Paz, Manaus, San Juan
    "Atlantic Standard Time", // (UTC-04:00) Heure Atlantique (Canada)
    "Pacific SA Standard Time", // (UTC-04:00) Santiago
    "Newfoundland Standard Time", // (UTC-03:30) Terre-Neuve-et-Labrador
    "Tocantins Standard Time", // (UTC-03:00) Araguaína
    "E. South America Standard Time", // (UTC-03:00) Brasilia
    "Argentina Standard Time", // (UTC-03:00) Buenos Aires
    "SA Eastern Standard Time", // (UTC-03:00) Cayenne, Fortaleza
    "Greenland Standard Time", // (UTC-03:00) Groenland
    "Montevideo Standard Time", // (UTC-03:00) Montevideo
    "Magallanes Standard Time", // (UTC-03:00) Punta Arenas
    "Saint Pierre Standard Time", // (UTC-03:00) Saint-Pierre-et-Miquelon
    "Bahia Standard Time", // (UTC-03:00) Salvador
    "Mid-Atlantic Standard Time", // (UTC-02:00) Centre-Atlantique - Ancien
    "Azores Standard Time", // (UTC-01:00) Les Açores
    "Cape Verde Standard Time", // (UTC-01:00) Îles de Cabo Verde
    "GMT Standard Time", // (UTC+00:00) Dublin, Édimbourg, Lisbonne, Londres
    "Greenwich Standard Time", // (UTC+00:00) Monrovia, Reykjavik
    "Sao Tome Standard Time", // (UTC+00:00) São Tomé
    "Morocco Standard Time", // (UTC+01:00) Casablanca
    "W. Central Africa Standard Time", // (UTC+01:00) Afrique centrale - Ouest
    "W. Europe Standard Time", // (UTC+01:00) Amsterdam, Berlin, Berne, Rome, Stockholm, Vienne
    "Central Europe Standard Time", // (UTC+01:00) Belgrade, Bratislava, Budapest, Ljubljana, Prague
    "Romance Standard Time", // (UTC+01:00) Bruxelles, Copenhague, Madrid, Paris
    "Central European Standard Time", // (UTC+01:00) Sarajevo, Skopje, Varsovie, Zagreb
    "Jordan Standard Time", // (UTC+02:00) Amman
    "GTB Standard Time", // (UTC+02:00) Athènes, Bucarest
    "Middle East Standard Time", // (UTC+02:00) Beyrouth
    "E. Europe Standard Time", // (UTC+02:00) Chisinau
    "Syria Standard Time", // (UTC+02:00) Damas
    "West Bank Standard Time", // (UTC+02:00) Gaza, Hébron
    "South Africa Standard Time", // (UTC+02:00) Harare, Pretoria
    "FLE Standard Time", // (UTC+02:00) Helsinki, Kiev, Riga, Sofia, Tallinn, Vilnius
    "South Sudan Standard Time", // (UTC+02:00) Juba
    "Israel Standard Time", // (UTC+02:00) Jérusalem
    "Kaliningrad Standard Time", // (UTC+02:00) Kaliningrad
    "Sudan Standard Time", // (UTC+02:00) Khartoum
    "Egypt Standard Time", // (UTC+02:00) Le Caire
    "Libya Standard Time", // (UTC+02:00) Tripoli
    "Namibia Standard Time", // (UTC+02:00) Windhoek
    "Arabic Standard Time", // (UTC+03:00) Bagdad
    "Turkey Standard Time", // (UTC+03:00) Istanbul
    "Arab Standard Time", // (UTC+03:00) Koweït, Riyad
    "Belarus Standard Time", // (UTC+03:00) Minsk
    "Russian Standard Time", // (UTC+03:00) Moscou, Saint-Pétersbourg
    "E. Africa Standard Time", // (UTC+03:00) Nairobi
    "Volgograd Standard Time", // (UTC+03:00) Volgograd
    "Iran Standard Time", // (UTC+03:30) Téhéran
    "Arabian Standard Time", // (UTC+04:00) Abu Dhabi, Muscat
    "Astrakhan Standard Time", // (UTC+04:00) Astrakhan, Oulianovsk
    "Azerbaijan Standard Time", // (UTC+04:00) Bakou
    "Caucasus Standard Time", // (UTC+04:00) Erevan
    "Russia Time Zone 3", // (UTC+04:00) Izhevsk, Samara
    "Mauritius Standard Time", // (UTC+04:00) Port Louis
    "Saratov Standard Time", // (UTC+04:00) Saratov
    "Georgian Standard Time", // (UTC+04:00) Tbilissi
    "Afghanistan Standard Time", // (UTC+04:30) Kaboul
    "West Asia Standard Time", // (UTC+05:00) Achgabat, Tachkent
    "Ekaterinburg Standard Time", // (UTC+05:00) Iekaterinbourg
    "Pakistan Standard Time", // (UTC+05:00) Islamabad, Karachi
    "Qyzylorda Standard Time", // (UTC+05:00) Kyzylorda
    "India Standard Time", // (UTC+05:30) Chennai, Kolkata, Mumbai, New Delhi
    "Sri Lanka Standard Time", // (UTC+05:30) Sri Jayawardenepura
    "Nepal Standard Time", // (UTC+05:45) Katmandou
    "Central Asia Standard Time", // (UTC+06:00) Astana
    "Bangladesh Standard Time", // (UTC+06:00) Dhaka
    "Omsk Standard Time", // (UTC+06:00) Omsk
    "Myanmar Standard Time", // (UTC+06:30) Rangoon
    "SE Asia Standard Time", // (UTC+07:00) Bangkok, Hanoi, Djakarta
    "Altai Standard Time", // (UTC+07:00) Barnaoul, Gorno-Altaïsk
    "W. Mongolia Standard Time", // (UTC+07:00) Hovd
    "North Asia Standard Time", // (UTC+07:00) Krasnoïarsk
    "N. Central Asia Standard Time", // (UTC+07:00) Novossibirsk
    "Tomsk Standard Time", // (UTC+07:00) Tomsk
    "China Standard Time", // (UTC+08:00) Beijing, Chongqing, Hong Kong (R.A.S.), Urumqi
    "North Asia East Standard Time", // (UTC+08:00) Irkoutsk
    "Singapore Standard Time", // (UTC+08:00) Kuala Lumpur, Singapour
    "Ulaanbaatar Standard Time", // (UTC+08:00) Oulan-Bator
    "W. Australia Standard Time", // (UTC+08:00) Perth
    "Taipei Standard Time", // (UTC+08:00) Taipei
    "Aus Central W. Standard Time", // (UTC+08:45) Eucla
    "Transbaikal Standard Time", // (UTC+09:00) Chita
    "Yakutsk Standard Time", // (UTC+09:00) Iakoutsk
    "Tokyo Standard Time", // (UTC+09:00) Osaka, Sapporo, Tokyo
    "North Korea Standard Time", // (UTC+09:00) Pyongyang
    "Korea Standard Time", // (UTC+09:00) Séoul
    "Cen. Australia Standard Time", // (UTC+09:30) Adélaïde
    "AUS Central Standard Time", // (UTC+09:30) Darwin
    "E. Australia Standard Time", // (UTC+10:00) Brisbane
    "AUS Eastern Standard Time", // (UTC+10:00) Canberra, Melbourne, Sydney
    "West Pacific Standard Time", // (UTC+10:00) Guam, Port Moresby
    "Tasmania Standard Time", // (UTC+10:00) Hobart
    "Vladivostok Standard Time", // (UTC+10:00) Vladivostok
    "Lord Howe Standard Time", // (UTC+10:30) Île Lord Howe
    "Russia Time Zone 10", // (UTC+11:00) Chokurdakh
    "Magadan Standard Time", // (UTC+11:00) Magadan
    "Sakhalin Standard Time", // (UTC+11:00) Sakhaline
    "Bougainville Standard Time", // (UTC+11:00) Île Bougainville
    "Norfolk Standard Time", // (UTC+11:00) Île Norfolk
    "Central Pacific Standard Time", // (UTC+11:00) Îles Salomon, Nouvelle-Calédonie
    "Russia Time Zone 11", // (UTC+12:00) Anadyr, Petropavlovsk-Kamtchatski
    "New Zealand Standard Time", // (UTC+12:00) Auckland, Wellington
    "Fiji Standard Time", // (UTC+12:00) Fidji
    "Kamchatka Standard Time", // (UTC+12:00) Petropavlovsk-Kamchatsky - Ancien
    "Chatham Islands Standard Time", // (UTC+12:45) Îles Chatham
    "Tonga Standard Time", // (UTC+13:00) Nuku’alofa
    "Samoa Standard Time", // (UTC+13:00) Samoa
    "Line Islands Standard Time", // (UTC+14:00) Kiritimati, Île
    "Greenwich Standard Time" // (UTC+00:00) Greenwich Standard Time
            };

        int procedure = 0;

        /// <summary>
        /// Opens the window for configuration num; mode1 1 restricts the sources to those the
        /// current user's starting level allows. If loading returns null, or the user check fails
        /// in mode 1, the window closes itself during construction. Load errors are only written to
        /// the debug log.
        /// </summary>
        public specificOptions12V2(int num, int mode1)
        {
            mode = mode1;
            myApp = Application.Current as App;
            myApp.mustSaveRessources = null;
            oldParam2 = "";
            oldParam6 = "";
            firstTime1 = true;
            // Creates the named controls; every control access below depends on it having run
            // first.
            InitializeComponent();
            filename = myApp.TELREVEX.BraraLinLocalDirectory + "\\prive\\dotnet\\TELREVEXBooking\\config.xml";
            // The import button needs both conditions: this instance is the server and the old
            // config file exists.
            if (myApp.jeSuisLeServeur() && File.Exists(filename))
            {
                this.importV1.Visibility = Visibility.Visible;
            }
            else
                this.importV1.Visibility = Visibility.Hidden;
            numConfig = num;
            if (numConfig != 0)
            {
                this.Nouevau1.Visibility = Visibility.Hidden;
                this.Delete1.Visibility = Visibility.Hidden;
            }
            firstTime = true;
            this.Title = "Booking";
            // Makes XAML bindings resolve against this window.
            this.DataContext = this;
            this.Liste1.ItemsSource = null;
            this.Liste2.ItemsSource = null;

            // Provider-specific controls start hidden; metInfos later shows the ones that match
            // the selected source's calendar type.
            exchange2007.Visibility = Visibility.Hidden;
            exchangeBookinPolicy.Visibility = Visibility.Hidden;
            MicrosoftGraph.Visibility= Visibility.Hidden;
            tls10.Visibility = Visibility.Hidden;
            doNotUseNotification.Visibility = Visibility.Hidden;
            useImpersonation.Visibility = Visibility.Hidden;
            useWebSocket.Visibility = Visibility.Hidden;
            useWebSocket.Visibility = Visibility.Hidden;
            sboButton.Visibility = Visibility.Hidden;
            tokenT.Visibility = Visibility.Hidden;
            tokenT1.Visibility = Visibility.Hidden;
            tokenT2.Visibility = Visibility.Hidden;
            tokenButton.Visibility = Visibility.Hidden;
            tokenButton_Copy.Visibility = Visibility.Hidden;
            setURLFor.Visibility = Visibility.Hidden;
            Click1.Visibility = Visibility.Hidden;
            Click2.Visibility = Visibility.Hidden;
            roomUserL.Visibility = Visibility.Hidden;
            roomUser.Visibility = Visibility.Hidden;
            roomPasswordL.Visibility = Visibility.Hidden;
            roomPassword.Visibility = Visibility.Hidden;
            roomPasswordButton.Visibility = Visibility.Hidden;
            configureButton.Visibility = Visibility.Hidden;
            testButton.Visibility = Visibility.Hidden;
            configureButton1.Visibility = Visibility.Hidden;
            monImage.Visibility = Visibility.Hidden;
            monImageButton.Visibility = Visibility.Hidden;
            monImageTexte.Visibility = Visibility.Hidden;
            gridMov.Visibility = Visibility.Hidden;
            gridLum.Visibility = Visibility.Hidden;
            gridMovIPX.Visibility = Visibility.Hidden;
            gridLumIPX.Visibility = Visibility.Hidden;
            nomURL.Visibility = Visibility.Hidden;
            // The log viewer button is available to administrators only.
            if (myApp.checkAdmin())
            {
                viewLogFile.Visibility = Visibility.Visible;
            }
            else
            {
                viewLogFile.Visibility = Visibility.Hidden;
            }
            startRefresh.Visibility = Visibility.Visible;
            startRefreshIPX.Visibility = Visibility.Visible;
            statusDomoticServerL.Visibility = Visibility.Hidden;
            statusDomoticServerIPXL.Visibility = Visibility.Hidden;

            // The default zone is the first label that contains "Paris", which is the
            // Brussels/Copenhagen/Madrid/Paris entry. metInfos replaces it with the source's
            // stored btimezoneId.
            timeZoneCombo.ItemsSource = timezones;
            for (int z = 0; z < timezones.Count; z++)
            {
                string x = timezones[z];
                if (x.Contains("Paris"))
                {
                    timeZoneCombo.SelectedIndex = z;
                    break;
                }
            }

            // No building, room or sensor is selected yet; with statutDomoticServer still at -1,
            // the status images show the unknown state.
            curGroup = null;
            curSite = null;
            curGroup1 = null;
            curGroupCapteur = null;
            curGroupCapteurIPX = null;
            metVisibiliteStatutWall();

            AjouteDebug("P0");
            try
            {
                p = new TELREVEXBookingParam();
                // Loads the elements for the App's selected companies level and this configuration
                // number.
                p.TELREVEXBookingElts = myApp.getTELREVEXRoomBookingElts(myApp.TELREVEX.selectedCompaniesLevel, numConfig);
                // A null list closes the window. An empty list instead gets one placeholder
                // element named "New File", so there is always something to select.
                if (p.TELREVEXBookingElts == null)
                {
                    this.Close();
                }
                else
                {
                    if (p.TELREVEXBookingElts.Count == 0)
                    {
                        TELREVEXBookingElt newElt = new TELREVEXBookingElt();
                        newElt.Name = "New File";
                        p.TELREVEXBookingElts.Add(newElt);
                    }
                    else if (mode == 1)
                    {
                        // Mode 1 needs a user with a non-zero starting level; otherwise it shows a
                        // message and closes before anything is bound.
                        if ((myApp.myTELREVEXUser == null) || (myApp.myTELREVEXUser.startingLevel == 0))
                        {
                            MessageBox.Show("user is null or no selected schedule level");
                            this.Close();
                            return;
                        }
                        else
                        {
                            // An element stays active only if Param2 holds a level that
                            // verifieSiLevelDansStartingLevel accepts for the user's starting
                            // level. An empty Param2, or a level that is refused, sets isActive to
                            // false.
                            for (int i = 0; i < p.TELREVEXBookingElts.Count; i++)
                            {
                                bool enable = true;
                                TELREVEXBookingElt curBookingElt = p.TELREVEXBookingElts[i];
                                if (curBookingElt.Param2 != "")
                                {
                                    int res = 0;
                                    try
                                    {
                                        // A non-numeric Param2 makes Int32.Parse throw; the empty
                                        // catch leaves res at 0, and 0 is then checked like any
                                        // other level.
                                        res = Int32.Parse(curBookingElt.Param2);
                                    }
                                    catch
                                    {
                                    }
                                    bool isOneOf = myApp.verifieSiLevelDansStartingLevel(res, myApp.myTELREVEXUser.startingLevel);
                                    if (isOneOf)
                                        enable = false;
                                }
                                if (enable)
                                    curBookingElt.isActive = false;
                            }
                        }
                    }
                    this.Liste1.ItemsSource = p.TELREVEXBookingElts;
                    // Each active element overwrites SelectedItem in turn, so the last active
                    // element in list order ends up selected.
                    if (mode == 1)
                    {
                        for (int i = 0; i < p.TELREVEXBookingElts.Count; i++)
                        {
                            TELREVEXBookingElt curBookingElt = p.TELREVEXBookingElts[i];
                            if (curBookingElt.isActive)
                            {
                                this.Liste1.SelectedItem = curBookingElt;
                            }
                        }
                    }
                    this.firstTime1 = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception is only logged; the window stays open with whatever was bound
                // before the error.
                myApp.TELREVEX.AjouteDebug("!!!!!! error:" + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Re-reads the current building's sensors from SQL and rebuilds both lists. capteurListe
        /// gets ctype &lt; 20 and capteurListeIPX gets ctype &gt; 20, so a sensor with ctype
        /// exactly 20 appears in neither. Each list's previous selection is restored by position,
        /// not by item.
        /// </summary>
        public void updateINfos()
        {
            if (curSite != null)
            {
                curSite.capteurs = myApp.getCapteursSQL(curSite.id);
                updateCapteursAssociatedRooms();

                int curInd2 = capteurListe.SelectedIndex;
                // The suppression flag is raised before the source is cleared, again before the
                // new source is bound, and again before the reselection, because each of these
                // changes touches the selection.
                doNotUpdateCapteur = true;
                capteurListe.ItemsSource = null;
                doNotUpdateCapteur = true;
                capteurListe.ItemsSource = curSite.capteurs.FindAll(
                   delegate (capteur x)
                   { return x.ctype < 20; }
                   );
                if (curInd2 != -1)
                {
                    doNotUpdateCapteur = true;
                    capteurListe.SelectedIndex = curInd2;
                }
                metInfosCapteur(true);

                // The same sequence for the relay-box inputs, reusing curInd2 for that list's own
                // previous index.
                curInd2 = capteurListeIPX.SelectedIndex;
                doNotUpdateCapteurIPX = true;
                capteurListeIPX.ItemsSource = null;
                doNotUpdateCapteurIPX = true;
                capteurListeIPX.ItemsSource = curSite.capteurs.FindAll(
                   delegate (capteur x)
                   { return x.ctype > 20; }
                   );
                if (curInd2 != -1)
                {
                    doNotUpdateCapteurIPX = true;
                    capteurListeIPX.SelectedIndex = curInd2;
                }
                metInfosCapteurIPX(true);
            }
        }

        public void messageTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped while the work runs and started again afterwards, which
            // restarts its interval.
            messageTimer.Stop();
            updateINfos();
            sendCommandeTest();
            messageTimer.Start();
        }

        /// <summary>
        /// Stores a token typed by the user as the EWS credential of the current source, then saves
        /// the configuration. The local p here hides the field p.
        /// </summary>
        void tokenButtonClick1(object sender, RoutedEventArgs e)
        {
            if (curGroup != null)
            {
                AskOneString p = new AskOneString("Please enter a token for EWS access", "token", "");
                p.ShowDialog();
                // A non-zero com from the dialog counts as confirmation; any other answer leaves
                // the source unchanged.
                if (p.com != 0)
                {
                    curGroup.tokenIssuer = "unknown";
                    CultureInfo culture = new CultureInfo("fr-FR");
                    // The issue date is written as dd/MM/yyyy in the fr-FR culture, the exact
                    // format metInfos parses to show the expiry date again later.
                    curGroup.tokenOriginalDate = DateTime.Now.ToString("dd/MM/yyyy", culture);
                    // Param6 takes the form "webToken," followed by the token, and a non-empty
                    // Param6 is what makes metInfos show the token labels.
                    curGroup.Param6 = "webToken," + p.res;
                    saveOneConfig();
                    tokenT1.Text = "got for " + curGroup.tokenIssuer;
                    // The displayed expiry is today plus 90 days, the same 90 days metInfos adds
                    // to the stored date.
                    DateTime expire = DateTime.Now.AddDays(90);
                    tokenT.Text = "expire on " + expire.ToString("dd/MM/yyyy", culture);
                    tokenT1.Visibility = Visibility.Visible;
                    tokenT.Visibility = Visibility.Visible;
                    tokenT2.Visibility = Visibility.Visible;
                    MessageBox.Show("saved!");
                }
            }
        }

        /// <summary>
        /// Shows the source selected in Liste1 (curGroup): the reverse of putModifs. The provider controls of its
        /// calendar type are shown (1 Exchange, 5 Office 365), then its buildings are loaded.
        /// </summary>
        public void metInfos()
        {
            // A null selection, such as an empty list or a cleared selection, empties every source
            // field and stops before any per-source work.
            curGroup = Liste1.SelectedItem as TELREVEXBookingElt;
            firstTime = false;
            if (curGroup == null)
            {
                clearAll0();
                return;
            }
            curGroup.metArgument();
            // Param2 and Param6 are recorded just as they are displayed, before any edit.
            oldParam2 = curGroup.Param2;
            oldParam6 = curGroup.Param6;
            taskName.Text = curGroup.Name;
            taskNameID.Text = curGroup.idBElt.ToString();
            int level = 0;
            int.TryParse(curGroup.Param2, out level);
            // The level's full name is shown only when Param2 parses to a non-zero level found in
            // sll. An empty Param2, for example, parses to 0 and gives an empty text.
            attribuerSchedulerLevelText.Text = (level != 0 && myApp.sll != null && myApp.sll.ContainsKey(level)) ? myApp.sll[level].fullName : "";
            calendarType.SelectedIndex = curGroup.mode;
            nomURLT.Text = curGroup.url;
            mailReportT.Text = curGroup.mailForReport;
            daysNumber.Text = curGroup.nbreJours.ToString();
            daysNumber1.Text = curGroup.nbreJours1.ToString();
            nbreJours2.Text = curGroup.nbreJours2.ToString();
            nomUser.Text = curGroup.user;
            // The stored password is encrypted; an empty stored value stays empty instead of being
            // passed to Decrypt.
            Password.Password = curGroup.password != "" ? myApp.Decrypt(curGroup.password) : "";
            tenantID.Text = curGroup.office365TenantId;
            int f = curGroup.Flags1;
            // Position b in this array is bit b of Flags1. For example, Flags1 = 5 (bits 0 and 2)
            // ticks autoriser1 and autoriser3. The null at position 16 leaves bit 16 without a
            // box, and position 15 (MicrosoftGraph) is the bit that testClick checks.
            CheckBox[] bits = { autoriser1, autoriser2, autoriser3, tls10, exchangeBookinPolicy, exchange2007, doNotUseNotification, autoriser4, useImpersonation, useWebSocket, mecanisme1, autoriser5, autoriser6, autoriser7, autoriser8, MicrosoftGraph, null, autoriser9, autoriser10, autoriser11, autoriser12, autoriser14, autoriser15, autoriser16, disableButton, autoriser17, autoriser18, autoriser19, autoriser20, autoriser21, autoriser22, autoriser24 };
            for (int b = 0; b < bits.Length; b++)
                if (bits[b] != null) bits[b].IsChecked = myApp.getBitFromValue(f, b);
            autoriser18Params.Text = curGroup.halfdayParams;
            // The low four bits of Flags2 select the web mode. Flags2 = 0x23, for example, gives
            // index 3; a value at or beyond the number of items leaves no selection (-1).
            bookingWebMode.SelectedIndex = (curGroup.Flags2 & 0xf) < bookingWebMode.Items.Count ? (curGroup.Flags2 & 0xf) : -1;
            doNotUsePersistentConnection.IsChecked = myApp.getBitFromValue(curGroup.Flags2, 5);
            // btimezoneId is one-based, so 0 gives index -1 and an empty combo.
            timeZoneCombo.SelectedIndex = curGroup.btimezoneId - 1;
            dureeMaxEvenement.Text = curGroup.dureeMaxEvenement.ToString();
            securitySID.Text = curGroup.securitySID;

            // The Exchange and EWS controls appear for mode 1 and mode 5 only.
            Visibility ews = (curGroup.mode == 1 || curGroup.mode == 5) ? Visibility.Visible : Visibility.Hidden;
            foreach (UIElement u in new UIElement[] { exchange2007, exchangeBookinPolicy, tls10, doNotUseNotification, useImpersonation, useWebSocket, tokenButton, tokenButton_Copy, tenantID, tenantIDL, roomUserL, roomUser, roomPasswordL, roomPassword, testButton })
                u.Visibility = ews;
            // configureButton1 is visible for modes 0 and 3 and also for 1 and 5, because in those
            // cases it follows ews.
            configureButton1.Visibility = (curGroup.mode == 0 || curGroup.mode == 3) ? Visibility.Visible : ews;
            MicrosoftGraph.Visibility = curGroup.mode == 5 ? Visibility.Visible : Visibility.Hidden;
            sboButton.Visibility = curGroup.mode == 5 ? Visibility.Visible : Visibility.Hidden;
            nomURL.Visibility = Visibility.Visible;
            // The token labels appear only when Param6 holds something.
            Visibility tok = curGroup.Param6 != "" ? Visibility.Visible : Visibility.Hidden;
            tokenT1.Text = "got for " + curGroup.tokenIssuer;
            DateTime dt;
            CultureInfo culture = new CultureInfo("fr-FR");
            // Expiry is the stored issue date plus 90 days. A date that does not parse as
            // dd/MM/yyyy in fr-FR gives an empty text instead of an error.
            tokenT.Text = DateTime.TryParseExact(curGroup.tokenOriginalDate, "dd/MM/yyyy", culture, DateTimeStyles.None, out dt) ? "expire on " + dt.AddDays(90).ToString("dd/MM/yyyy", culture) : "";
            tokenT.Visibility = tok;
            tokenT1.Visibility = tok;
            tokenT2.Visibility = tok;

            // The room and sensor fields are cleared before the buildings of the new source are
            // loaded, so nothing from the previous source stays on screen.
            clearAll();
            clearAllCapteur();
            clearAllCapteurIPX();
            updateBatimentsList(true);
        }

        /// <summary>Copies the room fields into the room being edited (curGroup1) and marks it modified when one differs.</summary>
        public void putModifs1()
        {
            if (curGroup1 == null) return;
            int cap = 0;
            // A capacity that is not a number is stored as 0.
            int.TryParse(capacity.Text, out cap);
            // An empty password field stores an empty string instead of encrypted text, which
            // matches how the room fields are filled on display.
            string pass = roomPassword.Password != "" ? myApp.Encrypt(roomPassword.Password) : "";
            bool modif = curGroup1.name != nomSalle.Text || curGroup1.calendarName != calendarName.Text || curGroup1.calendarId != calendarID.Text
                || curGroup1.user != roomUser.Text || curGroup1.password != pass || curGroup1.signageName != signageName.Text || curGroup1.capacity != cap;
            // When nothing differs, the method returns without setting modifs, so rooms the user
            // did not change stay unflagged.
            if (!modif) return;
            curGroup1.name = nomSalle.Text;
            curGroup1.calendarName = calendarName.Text;
            curGroup1.calendarId = calendarID.Text;
            curGroup1.user = roomUser.Text;
            curGroup1.password = pass;
            curGroup1.signageName = signageName.Text;
            curGroup1.capacity = cap;
            curGroup1.modifs = true;
        }

        /// <summary>The room chosen in Liste2 becomes the one edited (curGroup1), after the one edited before is kept.</summary>
        private void Liste2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This is an event raised by code, not by the user. It is skipped once, and the flag
            // is cleared so the next event is handled normally.
            if (doNotUpdate2)
            {
                doNotUpdate2 = false;
                return;
            }
            // The previous room's edits must be written back before curGroup1 is reassigned;
            // otherwise they would be lost or land on the new room.
            putModifs1();
            curGroup1 = Liste2.SelectedItem as Room;
            if (curGroup1 == null)
            {
                clearAll();
                return;
            }
            nomSalle.Text = curGroup1.name;
            calendarName.Text = curGroup1.calendarName;
            calendarID.Text = curGroup1.calendarId;
            roomUser.Text = curGroup1.user;
            roomID.Text = curGroup1.id.ToString();
            roomPassword.Password = curGroup1.password != "" ? myApp.Decrypt(curGroup1.password) : "";
            signageName.Text = curGroup1.signageName;
            capacity.Text = curGroup1.capacity.ToString();
        }

        /// <summary>
        /// Adds to the building the rooms ticked in a room list of the calendar server (AskRoomsFromExchangeList), its
        /// calendar being the room's address; a room already there (same calendar) is not added twice. A Google source
        /// (mode 0 and 3) picks its Google calendars instead (specificOptions12Google, with the source's token Param6 and
        /// account tokenIssuer, its rooms' calendars ticked): on OK the token and account are kept on the source and
        /// each calendar ticked that no room has yet becomes a room (its summary the name, its id the calendar id).
        /// </summary>
        private void roomsFromExchangeClick(object sender, RoutedEventArgs e)
        {
            if (curGroup == null || curSite == null) return;
            // Pending source and room edits are kept before the dialog opens, since the list of
            // rooms is rebuilt afterwards.
            putModifs(false);
            putModifs1();
            bool google = curGroup.mode == 0 || curGroup.mode == 3;
            List<CommonDirInfo> l = new List<CommonDirInfo>();
            // Every existing room is passed in already ticked. Its key is the calendar id for
            // Google and the calendar name otherwise, and it is the same key used below to avoid
            // adding duplicates.
            foreach (Room r in curSite.Rooms) l.Add(new CommonDirInfo { _dirName = r.name, _idt = google ? r.calendarId : r.calendarName, _checked = true });
            if (google)
            {
                specificOptions12Google g = new specificOptions12Google(curGroup.Param6, l, 0, curGroup.tokenIssuer);
                g.Owner = this;
                g.ShowDialog();
                if (!g.res1) return;
                curGroup.Param6 = g.token;
                curGroup.tokenIssuer = g.myEmail;
                foreach (CommonDirInfo c in g.cList)
                    if (!curSite.Rooms.Exists(r => r.calendarId == c._idt))
                        curSite.Rooms.Add(new Room { name = c._dirName, calendarId = c._idt, modifs = true });
            }
            else
            {
                AskRoomsFromExchangeList a = new AskRoomsFromExchangeList(curGroup.Name, curGroup, l, "");
                a.Owner = this;
                a.ShowDialog();
                if (!a.res) return;
                foreach (CommonDirInfo c in a.cList)
                    if (c._checked && !curSite.Rooms.Exists(r => r.calendarName == c._idt))
                        curSite.Rooms.Add(new Room { name = c._dirName, calendarName = c._idt, modifs = true });
            }
            // With curGroup1 cleared, a selection change raised by the re-binding finds no room
            // for putModifs1 to write into.
            curGroup1 = null;
            // Rooms is a List, which does not notify the ListBox of added items, so the source is
            // cleared and set again to make the list show the new rooms.
            Liste2.ItemsSource = null;
            Liste2.ItemsSource = curSite.Rooms;
        }

        /// <summary>
        /// Reads the calendar of the room edited for the days of the source (Microsoft Graph with the source's token,
        /// else Exchange) and shows what came.
        /// </summary>
        private async void testClick(object sender, RoutedEventArgs e)
        {
            // A test needs both a source and a room.
            if (curGroup == null || curGroup1 == null) return;
            putModifs(false);
            putModifs1();
            // Bit 15 of Flags1 is the MicrosoftGraph box; when it is set, the room is read through
            // Graph with the source's token and the result is shown directly.
            if (myApp.getBitFromValue(curGroup.Flags1, 15))
            {
                // A "mail:" prefix is removed to get the mailbox address; "mail:name", for
                // example, becomes "name".
                string mail = curGroup1.calendarName.StartsWith("mail:") ? curGroup1.calendarName.Substring(5) : curGroup1.calendarName;
                MessageBox.Show(await GetAppointments_Microsoft_Graph(curGroup.Param6, mail, curGroup1, curGroup.nbreJours));
                return;
            }
            // The room's event list is emptied first, so the count shown covers only what this
            // read adds.
            curGroup1.tvtr.Clear();
            await getAppointmentsForRoom(curGroup, curGroup1);
            string s = curGroup1.name + ": " + curGroup1.tvtr.Count + " appointments";
            foreach (TELREVEXRoomEvent ev in curGroup1.tvtr) s += "\r\n" + ev.start_time + " - " + ev.end_time + " " + ev.name;
            MessageBox.Show(s);
        }

        /// <summary>Empties the room fields.</summary>
        public void clearAll()
        {
            foreach (TextBox b in new TextBox[] { nomSalle, calendarName, calendarID, roomUser, roomID, capacity, signageName })
                b.Text = "";
            roomPassword.Password = "";
        }

        /// <summary>Empties the source fields (no source left).</summary>
        public void clearAll0()
        {
            foreach (TextBox b in new TextBox[] { taskName, taskNameID, attribuerSchedulerLevelText, nomURLT, mailReportT, daysNumber, daysNumber1, nbreJours2, nomUser, tenantID, autoriser18Params, dureeMaxEvenement, securitySID })
                b.Text = "";
            Password.Password = "";
            calendarType.SelectedIndex = -1;
            // The building and room lists are unbound as well, so no stale rooms remain selectable
            // once no source is selected.
            batiments.ItemsSource = null;
            Liste2.ItemsSource = null;
        }

        /// <summary>Empties the sensor fields.</summary>
        public void clearAllCapteur()
        {
            foreach (TextBox b in new TextBox[] { capteurIEEE, capteurName, capteurRoomName, capteurID, occupancyDateT, batteryDateT, batteryT, stateLumT, stateDateT })
                b.Text = "";
            occupancyButton.IsChecked = false;
            occupancyFlagButton.IsChecked = false;
        }

        /// <summary>Empties the relay-box input fields.</summary>
        public void clearAllCapteurIPX()
        {
            foreach (TextBox b in new TextBox[] { capteurNameIPX, capteurRoomNameIPX, capteurIDIPX, capteurIPX, occupancyIPXDateT, stateLumIPXT })
                b.Text = "";
            occupancyIPXButton.IsChecked = false;
            occupancyFlagButtonIPX.IsChecked = false;
        }

        /// <summary>Shows the domotic server's state (statutDomoticServer): -1 unknown blue, 0 red, 1 not found yellow, 2 ok green.</summary>
        public void metVisibiliteStatutWall()
        {
            // The status images are indexed by statutDomoticServer + 1. State 2, for example,
            // gives index 3, the green image. The relay-box images always copy the same state.
            Image[] imgs = { statutBleu, statutRouge, statutJaune, statutVert };
            Image[] imgsIPX = { statutBleuIPX, statutRougeIPX, statutJauneIPX, statutVertIPX };
            for (int i = 0; i < 4; i++)
            {
                imgs[i].Visibility = (statutDomoticServer + 1 == i) ? Visibility.Visible : Visibility.Hidden;
                imgsIPX[i].Visibility = imgs[i].Visibility;
            }
        }

        /// <summary>
        /// Graph v1.0 endpoint for the signed-in user, with the scope that requests read-write
        /// access to Outlook calendars.
        /// </summary>
        string _graphAPIEndpoint = "https://graph.microsoft.com/v1.0/me";
        string[] _scopes = new[] { "https://outlook.office365.com/calendars.readwrite" };
        /// <summary>
        /// MSAL public client for interactive sign-in; it stays null until something creates it.
        /// </summary>
        PublicClientApplication PublicClientApp = null;
        public List<string> bat = null;
        string debugFileName = "log.txt";


    }
}
