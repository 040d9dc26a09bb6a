/*
 * Covers the EveryWhere database wrapper when no database can be used, and the booking service's
 * handling of messages and report addresses. The first two tests open a missing or compact
 * database and check that each call gives its neutral answer, "0" or "not ok", and leaves the
 * connection settings as they were. The third builds a source with one building and one room,
 * drops message files where the service reads them, and checks what reaches the room.
 */
using System.Collections.Generic;
using System.IO;
using everyWhereDatabase;
using QuaviZo.booking;
using QuaviZo.Helper;
using QuaviZo.sources;
using Xunit;

namespace QuaviZo.Tests
{
    /// <summary>The merged EveryWhere database (007 and 008 pieces) and the booking service (bookingSystem pieces).</summary>
    public class MergedDatabaseAndBookingTests
    {
        [Fact]
        public void EveryWhereDatabaseThatCannotOpenStaysClosedAndLicenceKeysGiveNoDeviceLimit()
        {
            string err = "";
            // The path names a file that does not exist, so opening fails. The second argument is
            // the value later read back as typeDB.
            BraraLinEveryWhereDatabase db = new BraraLinEveryWhereDatabase(Path.Combine(Path.GetTempPath(), "missing-" + Path.GetRandomFileName() + ".mdb"), 0, "", "", ref err);
            db.chargeOptions(ref err);
            // ok stays 0 and err holds the failure text. The calls that follow return neutral
            // values instead of throwing.
            Assert.Equal(0, db.ok);
            Assert.NotEqual("", err);
            Assert.Equal("0", db.searchKey(1, ref err));
            Assert.Equal("not ok", db.changeCompany(1, "c", "p", ref err));

            // Each output starts as "-", so the check after the call shows that none was written
            // when the key is refused.
            string f1 = "-", f2 = "-", f3 = "-", f4 = "-", f5 = "-", f6 = "-", f7 = "-";
            Assert.False(db.extraitMatru("Zm9yZ2VkLDk5OTksOTk5OSx4LHgseCx4LDA=", ref f1, ref f2, ref f3, ref f4, ref f5, ref f6, ref f7, ref err));
            Assert.Equal("-------", f1 + f2 + f3 + f4 + f5 + f6 + f7);
        }

        [Fact]
        public void CompactVariantsRunTheAccessCodeAndGiveTheDatabaseBack()
        {
            string err = "";
            // This is type 1 with an .sdf name. The calls give neutral answers, and neither typeDB
            // nor the connection string changes.
            BraraLinEveryWhereDatabase db = new BraraLinEveryWhereDatabase("base.sdf", 1, "", "", ref err);
            string cs = db.myConnectionString;
            bool mustSetIP = false;
            Assert.Equal("0", db.findAndroid("tv", "", "mac", 1, "", ref mustSetIP, ref err));
            Assert.Equal("not ok", db.changeKey(1, "k", ref err));
            Assert.Equal(1, db.typeDB);
            Assert.Equal(cs, db.myConnectionString);
            Assert.False(mustSetIP);
        }

        [Fact]
        public void RoomMessagesReachTheirRoomAndReportsGoToTheSourceMailsOrTheDefault()
        {
            string dir = Path.Combine(Path.GetTempPath(), "qz-book-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            masterTELREVEXClass engine = new masterTELREVEXClass { debugFile = Path.Combine(dir, "log.txt"), BraraLinLocalDirectory = dir };
            Room room = new Room { id = 12, name = "Salle A" };
            TELREVEXBookingElt source = new TELREVEXBookingElt { idBElt = 3, mailForReport = "a@x.example;b@x.example" };
            source.Batiments.Add(new Batiment { id = 7, Rooms = new List<Room> { room } });
            source.faitArgument();
            bookingSystem b = new bookingSystem(new helper(engine, new TVTOptions(), dir), new TELREVEXBookingParam { TELREVEXBookingElts = { source } });

            // Messages are read from this subfolder of the local directory. Each file holds a room
            // id and a duration, and optionally an event ID, separated by semicolons.
            string messages = dir + "\\prive\\dotnet\\TELREVEXBooking\\Messages";
            Directory.CreateDirectory(messages);
            File.WriteAllText(Path.Combine(messages, "M_1.txt"), "12;30");
            File.WriteAllText(Path.Combine(messages, "M_2.txt"), "12;15;AAMk1");
            // Room 99 is in no building. The file is still removed, as the empty-folder check
            // shows.
            File.WriteAllText(Path.Combine(messages, "M_3.txt"), "99;10");
            b.traiteMessages();
            // A message without an ID fills addEv, and one with an ID fills addEv1.
            Assert.Equal(30, room.addEv.duree);
            Assert.Equal("AAMk1", room.addEv1.ID);
            Assert.Equal(15, room.addEv1.duree);
            Assert.Empty(Directory.GetFiles(messages));

            // mailForReport is split on semicolons. The source id, or the building id with the
            // extra argument 1, gives these addresses. An unknown id gives the default address
            // alone.
            Assert.Equal(new List<string> { "a@x.example", "b@x.example" }, b.getMailAddress(3));
            Assert.Equal(new List<string> { "a@x.example", "b@x.example" }, b.getMailAddress(7, 1));
            Assert.Equal(new List<string> { "reports@cloud.example" }, b.getMailAddress(4));
        }
    }
}
