/*
 * Checks start-up. commandLine.parse turns the arguments into a headless mode and its arguments, a
 * demo count or a new-cloud licence. The shipped english, french and german language files must
 * hold the same message ids and a well-formed rights list.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using QuaviZo;
using QuaviZo.sources;
using Xunit;

namespace QuaviZo.Tests
{
    public class StartTests
    {
        [Fact]
        public void CommandLineGivesTheHeadlessJobAndItsArguments()
        {
            // The first argument is the mode, and the next three fill arg, arg1 and arg2 in order.
            commandLine cl = commandLine.parse(new[] { "1", "clip.mp4", @"D:\videos", "30" });
            Assert.Equal(1, cl.mode);
            Assert.Equal("clip.mp4", cl.arg);
            Assert.Equal(@"D:\videos", cl.arg1);
            Assert.Equal("30", cl.arg2);

            // Missing arguments are left as empty strings.
            cl = commandLine.parse(new[] { "2" });
            Assert.Equal(2, cl.mode);
            Assert.Equal("", cl.arg2);

            // out of range, unknown or missing: the normal start
            Assert.Equal(0, commandLine.parse(new[] { "12", "x" }).mode);
            Assert.Equal(0, commandLine.parse(new[] { "/?" }).mode);
            Assert.Equal(0, commandLine.parse(new string[0]).mode);
            // The demo keyword ignores case. A non-number after it gives demo -1, and a number
            // gives that count.
            Assert.Equal(-1, commandLine.parse(new[] { "demo", "x" }).demo);

            Assert.Equal(3, commandLine.parse(new[] { "DEMO", "3" }).demo);
            // newcloud takes the next argument as the licence and leaves the mode at 0.
            cl = commandLine.parse(new[] { "newcloud", "KEY" });
            Assert.True(cl.newCloud);
            Assert.Equal("KEY", cl.licence);
            Assert.Equal(0, cl.mode);
        }

        [Fact]
        public void ShippedLanguagesHoldTheSameMessagesAndTheRightsList()
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "languages");
            string[] files = { "english.xml", "french.xml", "german.xml" };
            // Each file becomes a sorted list of its message ids, so the lists are equal only when
            // every language has the same ids.
            var ids = files.Select(f => XDocument.Load(Path.Combine(dir, f)).Descendants("message").Select(m => (int)m.Attribute("id")).OrderBy(i => i).ToList()).ToList();
            Assert.Equal(ids[0], ids[1]);
            Assert.Equal(ids[0], ids[2]);
            Assert.Contains(CaptionMessage, ids[0]);

            foreach (string f in files)
            {
                masterTVTClass tvt = new masterTELREVEXClass { debugFile = Path.Combine(Path.GetTempPath(), "qz-start-log.txt") };
                tvt.chargeMessage(Path.Combine(dir, f));
                // the user rights window reads message 999 rows from id 1000: "order,type,right,label", right < 460
                int max = int.Parse(tvt.getMessage(999));
                Assert.True(max > 0);
                for (int i = 0; i < max; i++)
                {
                    // Splitting into at most four parts keeps any commas inside the label.
                    string[] p = tvt.getMessage(1000 + i).Split(new[] { ',' }, 4);
                    Assert.Equal(4, p.Length);
                    Assert.InRange(int.Parse(p[2]), 1, 459);
                }
                // The id just after the last row must be empty, so the count in message 999 does
                // not stop short of a row.
                Assert.Equal("", tvt.getMessage(1000 + max));
                // int.Parse throws, and so fails the test, if message 998 is not an integer.
                int.Parse(tvt.getMessage(998));
                Assert.Contains("{1}", tvt.getMessage(429));
            }
        }

        // message 17, the caption of QuaviZo's message boxes (TVT.getMessage(17))
        const int CaptionMessage = 17;
    }
}
