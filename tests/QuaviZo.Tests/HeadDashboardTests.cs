/*
 * Checks two parts of the head dashboard. A dashboard item's putArgument spreads its packed Param1
 * entries into its user-ID fields. An IPTV configuration with groups and tariffs survives an XML
 * string round trip, and a copy taken afterwards does not follow later edits.
 */
using System.Collections.ObjectModel;
using QuaviZo.sources;
using Xunit;

namespace QuaviZo.Tests
{
    /// <summary>The head dashboard (jobs 16 and 18): its tiles' values and its IPTV configuration file.</summary>
    public class HeadDashboardTests
    {
        [Fact]
        public void TileValuesComeFromTheirPlacesInParam1()
        {
            // as MainDashboard.chercheAdmin reads the admin (mid 14) and signage (mid 7) tiles
            TELREVEXDashboardItem it = new TELREVEXDashboardItem { type = 20, mid = 7, Param1 = "1,14¤2,3¤3,4¤4,5¤5,6¤6,wall¤7,x,y" };
            // Param1 holds ¤-separated key,value entries. Entries 1 to 5 fill userID to userID4,
            // and 6 and 7 fill userIDS1 and userIDS2. Only the first comma splits key from value,
            // so entry 7 gives "x,y" whole.
            it.putArgument();
            Assert.Equal(new[] { 14, 3, 4, 5, 6 }, new[] { it.userID, it.userID1, it.userID2, it.userID3, it.userID4 });
            Assert.Equal("wall", it.userIDS1);
            Assert.Equal("x,y", it.userIDS2);
        }

        [Fact]
        public void ConfigKeepsGroupsAndTariffsThroughItsFileAndItsCopyStandsApart()
        {
            // Window2 reads IPTV\config.xml with loadFromString and keeps copy() to see what changed (saveIPTVConfig)
            IPTVConfig c = new IPTVConfig();
            c.IPTVChannelGroups.Add(new IPTVChannelGroup { compteur = 2, name = "Base", channelIDs = new ObservableCollection<int> { 7, 9 } });
            IPTVTariff t = new IPTVTariff { compteur = 1, name = "Tarif" };
            t.IPTVChannels.Add(c.IPTVChannelGroups[0]);
            // After the round trip the tariff is read through channelGroupIDs, which hold each
            // group's compteur (here 2). They are filled from IPTVChannels before saving.
            t.putIDsInChannelGroupIDs();
            c.IPTVTariffs.Add(t);

            IPTVConfig read = new IPTVConfig().loadFromString(xmlSerial.saveToString(c));
            Assert.Equal(new[] { 7, 9 }, read.IPTVChannelGroups[0].channelIDs);
            Assert.Equal(new[] { 2 }, read.IPTVTariffs[0].channelGroupIDs);
            // Text that is not well-formed XML gives null rather than an exception.
            Assert.Null(new IPTVConfig().loadFromString("<not a config"));

            // Adding 11 to the read group changes it alone. The copy still compares equal to the
            // first group, while the edited one no longer does.
            IPTVConfig old = read.copy();
            read.IPTVChannelGroups[0].channelIDs.Add(11);
            Assert.True(old.IPTVChannelGroups[0].compare(c.IPTVChannelGroups[0]));
            Assert.False(read.IPTVChannelGroups[0].compare(old.IPTVChannelGroups[0]));
        }
    }
}
