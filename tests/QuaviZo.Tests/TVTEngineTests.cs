/*
 * Checks the engine's helpers on a masterTELREVEXClass whose debug log sits in a per-test
 * directory. They cover message lookup from a language file, XML save and load of TVTOptions, the
 * length-prefixed zip of strings, and the packing of user settings into param2.
 */
using System.IO;
using QuaviZo.sources;
using Xunit;

namespace QuaviZo.Tests
{
    public class TVTEngineTests
    {
        static masterTVTClass NewEngine(string dir)
        {
            // The directory is created first so the debug log has a place to be written.
            Directory.CreateDirectory(dir);
            return new masterTELREVEXClass { debugFile = Path.Combine(dir, "log.txt") };
        }

        [Fact]
        public void MessagesAreLookedUpByIdFromTheLanguageFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "qz-msg-" + Path.GetRandomFileName());
            masterTVTClass tvt = NewEngine(dir);
            string f = Path.Combine(dir, "english.xml");
            File.WriteAllText(f, "<messages><message id=\"317\">Use the exported database?</message><message id=\"998\">3</message></messages>");
            tvt.chargeMessage(f);
            Assert.Equal("Use the exported database?", tvt.getMessage(317));
            Assert.Equal("3", tvt.getMessage(998));
            Assert.Equal("", tvt.getMessage(1));
            // A missing file keeps the messages already loaded and writes a "not found" line to
            // the debug log.
            tvt.chargeMessage(Path.Combine(dir, "missing.xml"));
            Assert.Equal("3", tvt.getMessage(998));
            Assert.Contains("missing.xml not found", File.ReadAllText(tvt.debugFile));
        }

        [Fact]
        public void OptionsRoundTripThroughFileAndString()
        {
            string dir = Path.Combine(Path.GetTempPath(), "qz-opt-" + Path.GetRandomFileName());
            masterTVTClass tvt = NewEngine(dir);
            TVTOptions o = new TVTOptions { modeServer = masterTVTClass.BraraLin_mode_server.CLIENT_SERVER_MODE, langue = 1, proxyUse = true, proxyName = "proxy", EVWChunkNumber = "4" };
            string fn = Path.Combine(dir, "prive", "QuaviZoOptions.xml");
            tvt.creeTousDirectory(fn);
            tvt.SerializeObject(o, fn);
            TVTOptions back = tvt.DeserializeObject(fn, new TVTOptions());
            // Comparing serialized text means every field must survive, not only the ones
            // asserted.
            Assert.Equal(tvt.SerializeObject(o), tvt.SerializeObject(back));
            Assert.Equal(1, back.modeServer);

            string shipped = Path.Combine(System.AppContext.BaseDirectory, "prive", "QuaviZoOptions.xml");
            // With a null default, the shipped file must still load: its encrypted is "new" and
            // its typeBase is 1.
            TVTOptions def = tvt.DeserializeObject(shipped, (TVTOptions)null);
            Assert.Equal("new", def.encrypted);
            Assert.Equal(1, def.typeBase);

            TVTOptions kept = new TVTOptions();
            // Bad XML returns the very default passed in. The OrNull variant returns null instead.
            Assert.Same(kept, tvt.DeserializeObjectString("<notXml", kept));
            Assert.Null(tvt.DeserializeObjectStringOrNull("<notXml", kept));
        }

        [Fact]
        public void ZipStringKeepsTheLengthPrefixAndRoundTrips()
        {
            masterTVTClass tvt = NewEngine(Path.Combine(Path.GetTempPath(), "qz-zip"));
            // é and ¤ take two UTF-8 bytes each, so the prefix must be 5004 while s has 5002
            // chars.
            string s = "é¤" + new string('a', 5000);
            byte[] z = tvt.zipString(s);
            Assert.Equal(System.Text.Encoding.UTF8.GetByteCount(s), System.BitConverter.ToInt32(z, 0));
            Assert.Equal(s, tvt.unzipString(z));
            Assert.Null(tvt.zipString(""));
        }

        [Fact]
        public void UserSettingsArePackedInParam2()
        {
            TELREVEXUser u = new TELREVEXUser { startingLevelmz = "zone", webAccessval2 = 7, separateur = "S" };
            u.faitArgument();
            // Only set fields are packed, each as index,value and joined by ¤: 1 is
            // startingLevelmz, 5 is webAccessval2 and 7 is separateur.
            Assert.Equal("1,zone¤5,7¤7,S", u.param2);
            TVTUser v = new TVTUser { param2 = u.param2 };
            v.putArgument();
            Assert.Equal("zone", v.startingLevelmz);
            Assert.Equal(7, v.webAccessval2);
            // A field absent from param2 unpacks as an empty string.
            Assert.Equal("", v.redmineUser);
        }
    }
}
