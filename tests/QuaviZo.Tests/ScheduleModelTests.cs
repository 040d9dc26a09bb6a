/*
 * Tests the schedule model's packing of options into argument strings, and its XML round trips
 * through masterTVTClass. Most types follow one sequence: set the options, pack them with
 * faitArgument into ¤-separated key,value entries, serialize, deserialize, then unpack with
 * metArgument or putArgument. The raw option fields come back empty from the XML alone. Other
 * tests cover player and group files, screen folders, booking configuration, the media database
 * file and playlist-group undo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using QuaviZo.sources;
using Xunit;

namespace QuaviZo.Tests
{
    public class ScheduleModelTests
    {
        /// <summary>
        /// One shared engine serializes for every test. Its debug log goes to the temporary folder.
        /// </summary>
        static readonly masterTVTClass tvt = new masterTELREVEXClass { debugFile = Path.Combine(Path.GetTempPath(), "qz-model.log") };

        static string TempDir()
        {
            string d = Path.Combine(Path.GetTempPath(), "qz-model-" + Path.GetRandomFileName());
            Directory.CreateDirectory(d);
            return d;
        }

        [Fact]
        public void PastedPlaylistEntryGetsItsArgumentsBackAfterTheXmlCopy()
        {
            // As DashPlaylistManager pastes: faitArgument, serialize, deserialize, metArgument.
            SEItem sei = new SEItem { MediaItemID = 12, typeSEI = 2, order = 3, _duration = 40000, _condSEI = "1¤2¤" };
            sei._var1 = 1200; sei._var2 = 0; sei._var5 = -4; sei._uneFois = true;
            sei.playListStart = "start,now"; sei.playListAudio = "a.mp3";
            // Zero and empty values are left out, so _var2 and playListStop add no entry. The bool
            // is written as 1, and keys appear in ascending order.
            sei.faitArgument();
            Assert.Equal("1,1200¤5,-4¤6,1¤7,start,now¤9,a.mp3", sei._paramSEI);
            // A missing key reads as an empty string. A value containing commas, as in key 7, is
            // returned whole.
            Assert.Equal("", packedArguments.get(sei._paramSEI, 2));
            Assert.Equal("start,now", packedArguments.get(sei._paramSEI, 7));

            // The XML does not restore _var1, so it stays 0 until metArgument unpacks _paramSEI.
            SEItem copy = tvt.DeserializeObjectString(tvt.SerializeObject(sei), new SEItem());
            Assert.Equal(0, copy._var1);
            copy.metArgument();
            Assert.Equal(1200, copy.var1);
            Assert.Equal(-4, copy._var5);
            Assert.True(copy.uneFois);
            Assert.Equal("start,now", copy.playListStart);
            Assert.Equal("", copy.playListStop);
            Assert.Equal("a.mp3", copy.playListAudio);
            Assert.Equal(12, copy.ID);
            Assert.Equal(40000, copy.duration);

            // copieSEItem gives an independent object: changing the copy's _var1 leaves the
            // original at 1200.
            SEItem c2 = sei.copieSEItem();
            c2._var1 = 1;
            Assert.Equal(1200, sei._var1);
        }

        [Fact]
        public void ArgumentReaderStopsAtLargerKeysAndToleratesBadOnes()
        {
            // The reader stops at the first key larger than the one sought, so key 3 placed after
            // 5 is not found.
            Assert.Equal("", packedArguments.get("1,a¤5,b¤3,c", 3));
            Assert.Equal("b", packedArguments.get("1,a¤5,b", 5));
            // A key that is not a number gives an empty string rather than an exception. getInt
            // falls back to its default, 7, when the value is not a number.
            Assert.Equal("", packedArguments.get("x,a", 1));
            Assert.Equal(7, packedArguments.getInt("2,oops¤3,1", 2, 7));
            // add skips a zero value, so only the entry for key 2 appears.
            Assert.Equal("2,x", packedArguments.add(packedArguments.add("", 1, 0), 2, "x"));
        }

        [Fact]
        public void ScheduleSlotOptionsComeBackFromParamSEThroughTheScheduleXml()
        {
            SElement se = new SElement { CompteurSE = 5, SEName = "matin", _StartTime = new DateTime(1900, 1, 1, 6, 0, 0), _EndTime = new DateTime(1900, 1, 1, 9, 30, 0) };
            se._modeCycle1 = true; se._ilEstLie1 = true; se.lie = 2; se.modeLiaison = 6; se.numModeLiaison = 3;
            se.toutesles = 90; se.jusqua = 1500; se.repet = new List<int> { 480, 1530 };
            se._seRightL.Add(new SElementRights { _userID = 7, _right = 1 });
            se._seil.Add(new SEItem { MediaItemID = 4 });
            // faitArgument packs the slot's options into paramSE, which travels inside the
            // schedule XML and restores them on reading.
            se.faitArgument();
            Schedule s = new Schedule { CompteurS = 1, SName = "lundi", sel = new List<SElement> { se } };

            Schedule back = tvt.DeserializeObjectString(tvt.SerializeObject(s), new Schedule());
            SElement b = back.sel[0];
            Assert.Equal(new DateTime(1900, 1, 1, 9, 30, 0), b.EndTime);
            // modeCycle and modeCycle1 are separate options. Setting one leaves the other false.
            Assert.False(b.modeCycle);
            Assert.True(b.modeCycle1);
            Assert.True(b._ilEstLie1);
            Assert.Equal(2, b.lie);
            Assert.Equal(6, b.modeLiaison);
            Assert.Equal(3, b.numModeLiaison);
            Assert.Equal(90, b.toutesles);
            Assert.Equal(1500, b.jusqua);
            Assert.Equal(new List<int> { 480, 1530 }, b.repet);
            Assert.Equal(7, b.seRightL[0]._userID);
            Assert.Equal(4, b.seil[0].MediaItemID);

            // A slot read from the database gets its options from the paramSE column alone.
            SElement fromDb = new SElement { paramSE = se.paramSE };
            Assert.Equal(1500, fromDb.jusqua);
        }

        [Fact]
        public void EveryScheduleLevelOptionSurvivesFaitThenPutArgument()
        {
            ScheduleLevels sl = new ScheduleLevels();
            int n = 1;
            List<FieldInfo> options = new List<FieldInfo>();
            // Reflection picks every public field marked XmlIgnore, skipping names starting with
            // temp and types other than int, string and bool. Each gets a distinct value: ints 1,
            // 2, 3 and so on, strings v plus the counter and a comma, bools true. A newly added
            // option of these types is checked with no test change.
            foreach (FieldInfo f in typeof(ScheduleLevels).GetFields())
            {
                if (f.GetCustomAttribute<XmlIgnoreAttribute>() == null || f.Name.StartsWith("temp")) continue;
                // The comma in each string checks that values containing commas unpack whole.
                if (f.FieldType == typeof(int)) f.SetValue(sl, n++);
                else if (f.FieldType == typeof(string)) f.SetValue(sl, "v" + n++ + ",x");
                else if (f.FieldType == typeof(bool)) f.SetValue(sl, true);
                else continue;
                options.Add(f);
            }
            sl._slMail.Add(new SElementRights { _userID = 3, _right = 2 });
            sl.faitArgument();

            ScheduleLevels back = tvt.DeserializeObjectString(tvt.SerializeObject(sl), new ScheduleLevels());
            // publishMode reads 0 after the XML copy, before putArgument runs.
            Assert.Equal(0, back.publishMode);
            back.putArgument();
            foreach (FieldInfo f in options) Assert.Equal(f.GetValue(sl), f.GetValue(back));
            // slRightL, never filled, comes back empty, while the _slMail entry returns through
            // slMail.
            Assert.Empty(back.slRightL);
            Assert.Equal(3, back.slMail[0]._userID);
        }

        [Fact]
        public void PlayerPCSettingsAreReadAndWrittenByName()
        {
            ScheduleLevels pc = new ScheduleLevels();
            // metParamPlayerPC adds a name the first time and replaces its value afterwards, so
            // the name list keeps its first-seen order with no duplicates. An unknown name reads
            // as an empty string.
            pc.metParamPlayerPC("name", "0");
            pc.metParamPlayerPC("m_port", "5100");
            pc.metParamPlayerPC("name", "hall");
            Assert.Equal(new List<string> { "name", "m_port" }, pc.playerPCParamsCom);
            Assert.Equal("hall", pc.prendParamPlayerPC("name"));
            Assert.Equal("5100", pc.prendParamPlayerPC("m_port"));
            Assert.Equal("", pc.prendParamPlayerPC("adresseIP"));
        }

        [Fact]
        public void MediaArgumentsFeedThePublicationAndComparisonsSeeChanges()
        {
            MediaItems mi = new MediaItems { compteur = 9, name = "clip.mp4", type = 1, duration = 3725000, var1 = 2000, var2 = 60000 };
            mi._logoOn = 2; mi._playoutDelay = 3; mi._playoutUseCustomTitle = true; mi._playoutCustomTitle = "Titre";
            mi._slRightL.Add(new SElementRights { _userID = 4, _right = 1 });
            mi.faitArgument();
            // App.Publish.cs reads the in point, out point and total length as arguments 1, 2 and 3.
            Assert.Equal("2000", packedArguments.get(mi.paramSEI, 1));
            Assert.Equal("60000", packedArguments.get(mi.paramSEI, 2));
            Assert.Equal("3725000", packedArguments.get(mi.paramSEI, 3));
            // 3725000 ms is 3725 s, which is 1 hour, 2 minutes and 5 seconds, hence 1:02:05.
            Assert.Equal("clip.mp4 (1:02:05)", mi.nameAndDuration);

            MediaItems old = tvt.DeserializeObjectString(tvt.SerializeObject(mi), new MediaItems());
            Assert.True(mi.compare(old));
            // The raw fields are cleared first so that putArgument visibly restores them from
            // paramSEI.
            old._logoOn = 0; old._slRightL.Clear();
            old.putArgument();
            Assert.Equal(2, old._logoOn);
            Assert.Equal("Titre", old._playoutCustomTitle);
            Assert.Equal(4, old.slRightL[0]._userID);

            mi.title = "new";
            Assert.False(mi.compare(old));

            MediaItems copy = new MediaItems { compteur = 10, name = "clip - copy", level = 3 };
            // CopyMediaItems takes the content of mi but keeps the target's own compteur, name and
            // level.
            copy.CopyMediaItems(mi);
            Assert.Equal(10, copy.Compteur);
            Assert.Equal("clip - copy", copy.Name);
            Assert.Equal(3, copy.level);
            Assert.Equal("new", copy.title);
            Assert.Equal(3, copy._playoutDelay);

            // 999 ms gives an empty string and 60000 ms gives 60s. 3600000 ms gives 60:00, counted
            // in minutes rather than hours as nameAndDuration does.
            Assert.Equal("", mi.makeDuree(999));
            Assert.Equal(" (60s)", mi.makeDuree(60000));
            Assert.Equal(" (60:00)", mi.makeDuree(3600000));
        }

        [Fact]
        public void JobRecurrenceIsKeptInParam1AndCompareSeesIt()
        {
            ScheduledJobs job = new ScheduledJobs { compteur = 2, name = "backup", recurType = 1, Param4 = "-full" };
            job.heure1 = 30; job.heure2 = 1320; job.heure3 = 360; job.days = 64; job.condDate = "01/02/2026,-10/02/2026";
            job.sessionIDs.Add(17);
            // faitArgument packs the recurrence into Param1, and compare matches the job with its
            // XML copy. Once heure3 changes and is packed again, compare finds a difference.
            job.faitArgument();
            ScheduledJobs old = tvt.DeserializeObjectString(tvt.SerializeObject(job), new ScheduledJobs());
            Assert.True(job.compare(old));
            // metArgument unpacks Param1 back into heure2, days and condDate.
            old.metArgument();
            Assert.Equal(1320, old.heure2);
            Assert.Equal(64, old.days);
            Assert.Equal("01/02/2026,-10/02/2026", old.condDate);

            job.heure3 = 300;
            job.faitArgument();
            Assert.False(job.compare(old));
        }

        [Fact]
        public void PlayerFilesAreWrittenAndReadBack()
        {
            string d = TempDir();
            BraraLinSchedule s = new BraraLinSchedule();
            s.myparam.heureDebutJournee = 360;
            s.myparam.startingGroup = @"c:\braralin\groups\open.xml";
            s.Items = new[] { new Item { Id = 3, name = "a.mp4", start = 360, end = 420, duration = 1500, par1 = "Stat=1" }, new Item { next = 1, name = "b.jpg" } };
            string f = Path.Combine(d, "schedule.xml");
            s.save(f);
            BraraLinSchedule back = new BraraLinSchedule().load(f);
            Assert.Equal(360, back.myparam.heureDebutJournee);
            Assert.Equal(@"c:\braralin\groups\open.xml", back.myparam.startingGroup);
            Assert.Equal("Stat=1", back.Items[0].par1);
            Assert.Equal(1, back.Items[1].next);

            BraraLinSchedule none = new BraraLinSchedule();
            // A missing file makes load return null and leaves a message naming the file in error.
            Assert.Null(none.load(Path.Combine(d, "missing.xml")));
            Assert.Contains("missing.xml", none.error);

            BraraLinGroup g = new BraraLinGroup { Id = 8, cond = "c", Items = new[] { new ItemGroup { name = "x.mp4", Flag = 12352 } } };
            string gx = g.saveToString();
            // App.PlayoutStats.cs's group encryption rewrites these tags, so the group file must use them.
            Assert.Contains("<BRARALINGROUP xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">", gx);
            Assert.Contains("<ITEMS>", gx);
            // The group text also reads back through the generic deserializer with Flag intact.
            Assert.Equal(12352, tvt.DeserializeObjectString(gx, new BraraLinGroup()).Items[0].Flag);

            BraraLinScheduleA a = new BraraLinScheduleA();
            a.timeBlocks.Add(new TimeBlock { start = "06:00", cycle = 1, items = new List<ItemA> { new ItemA { name = "a.mp4", cycle = 1 } } });
            // The A form is saved to the same path, replacing the earlier schedule file.
            a.save(f);
            Assert.Equal("a.mp4", new BraraLinScheduleA().load(f).timeBlocks[0].items[0].name);
        }

        [Fact]
        public void ScreenFolderIsTheSameFromItsNameOrItsFullPath()
        {
            // getDir(0) joins base and name with one backslash whether or not the base ends with
            // one, and a full path under the base gives the same folder. For getDir(1), third
            // argument 0 puts .Publish. under the base and 2 puts it under the screen folder.
            CTVSlideDir byName = new CTVSlideDir(@"d:\publish\", @"Preview\ID4", 0);
            CTVSlideDir byPath = new CTVSlideDir(@"d:\publish", byName.getDir(0), 2);
            Assert.Equal(@"d:\publish\Preview\ID4", byName.getDir(0));
            Assert.Equal(byName.getDir(0), byPath.getDir(0));
            Assert.Equal(@"d:\publish\.Publish.", byName.getDir(1));
            Assert.Equal(@"d:\publish\Preview\ID4\.Publish.", byPath.getDir(1));
            Assert.Equal("", byName.error);
            // An empty base leaves a message in error.
            Assert.NotEqual("", new CTVSlideDir("", "x", 0).error);
        }

        [Fact]
        public void BookingConfigurationKeepsItsSourcesRoomsAndChanges()
        {
            TELREVEXBookingElt be = new TELREVEXBookingElt { idBElt = 1, Name = "O365", mode = 5 };
            be.isActive = true; be.tokenIssuer = "https://login"; be.btimezone = 60; be.mailForReport = "a@b.c";
            Room r = new Room { id = 21, site = 4, name = "Salle 1" };
            r.floorID = 2; r.floorOrder = 3; r.floorIDrf.Add(new RoomFloor { id = 5, order = 1 });
            r.faitArgument();
            be.Batiments.Add(new Batiment { id = 4, name = "Siège", Rooms = new List<Room> { r } });
            be.faitArgument();
            TELREVEXBookingParam p = new TELREVEXBookingParam { mediasDir = @"c:\braralin" };
            p.TELREVEXBookingElts.Add(be);

            // loadFromString rebuilds the booking parameters from serialized text and gives null
            // for text that is not XML.
            TELREVEXBookingParam back = new TELREVEXBookingParam().loadFromString(tvt.SerializeObject(p));
            TELREVEXBookingElt b = back.TELREVEXBookingElts[0];
            Assert.True(b.isActive);
            Assert.Equal("https://login", b.tokenIssuer);
            Assert.Equal(60, b.btimezone);
            Assert.Equal("a@b.c", b.mailForReport);
            // regardeModifs is false right after loading. It turns true once a building's
            // deletedCapteurs gets an entry.
            Assert.False(b.regardeModifs());

            Batiment bat = b.Batiments[0];
            // The rooms' floor fields come back only after the building's metArgument.
            bat.metArgument();
            Assert.Equal(2, bat.Rooms[0].floorID);
            Assert.Equal(3, bat.Rooms[0].floorOrder);
            Assert.Equal(5, bat.Rooms[0].floorIDrf[0].id);
            bat.deletedCapteurs.Add(9);
            Assert.True(b.regardeModifs());
            Assert.Null(new TELREVEXBookingParam().loadFromString("<notXml"));

            TVTBookingElt sameSource = b;
            Assert.Equal("O365", sameSource.Name);
        }

        [Fact]
        public void MediaDatabaseFileKeepsFieldsAndOptions()
        {
            string f = Path.Combine(TempDir(), "masterDb.xml");
            myXML db = new myXML { previewDesignID = 6 };
            db.fields.Add(new myXMLField { name = "tvtid", type = "media", records = new List<myXMLRecord> { new myXMLRecord { id = 3, val = "videos/a.mp4" } } });
            db.specialType = 2; db.specialTypeParameter = "1,x¤37,y";
            db.faitArgument();
            db.saveMyXML(f, false, false);
            // Saving again with true leaves a .bak copy beside the file.
            db.saveMyXML(f, true, false);
            Assert.True(File.Exists(f + ".bak"));
            myXML back = new myXML().loadMyXML(f);
            Assert.Equal("videos/a.mp4", back.fields[0].records[0].val);
            Assert.Equal(6, back.previewDesignID);
            // specialType and specialTypeParameter travel packed: faitArgument runs before saving
            // and metArgument after loading.
            back.metArgument();
            Assert.Equal(2, back.specialType);
            Assert.Equal("1,x¤37,y", back.specialTypeParameter);
            Assert.Null(new myXML().loadMyXML(f + ".none"));
        }

        [Fact]
        public void PlaylistGroupUndoAndRedoGiveBackEarlierStates()
        {
            ScheduleGroups sg = new ScheduleGroups { compteur = 4, name = "g" };
            sg._seilo.Add(new SEItem { CompteurSEI = 1 });
            sg.seil.Add(new SEItem { CompteurSEI = 1, MediaItemID = 10, _var1 = 500 });
            ScheduleGroupsUndo u = new ScheduleGroupsUndo((masterTELREVEXClass)tvt, sg);
            // With no recorded state yet, clickUndo gives null.
            Assert.Null(u.clickUndo(sg));

            // addUndo records the group as it is now. clickUndo returns that state, dropping the
            // later change to seil and Flags. _seilo is not part of the snapshot: the restored
            // group shares the live list.
            u.addUndo(sg);
            sg.seil.Add(new SEItem { MediaItemID = 11 });
            sg.Flags = 0x400;
            ScheduleGroups back = u.clickUndo(sg);
            Assert.Single(back.seil);
            Assert.Equal(500, back.seil[0]._var1);
            Assert.Equal(0, back.Flags);
            Assert.Same(sg._seilo, back._seilo);

            // clickRedo returns the state current at the undo, with both items and Flags. After
            // that there is nothing to redo, so it gives null.
            ScheduleGroups again = u.clickRedo();
            Assert.Equal(2, again.seil.Count);
            Assert.Equal(0x400, again.Flags);
            Assert.Null(u.clickRedo());
        }
    }
}
