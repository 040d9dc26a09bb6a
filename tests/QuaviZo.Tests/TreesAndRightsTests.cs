/*
 * Loads each shipped language file and checks that every row of its rights list carries a non-zero
 * type.
 */
using System;
using System.IO;
using QuaviZo.sources;
using Xunit;

namespace QuaviZo.Tests
{
    public class TreesAndRightsTests
    {
        [Fact]
        public void EveryRightOfTheRightsWindowIsACheckBox()
        {
            foreach (string file in new[] { "english.xml", "french.xml", "german.xml" })
            {
                masterTVTClass tvt = new masterTELREVEXClass { debugFile = Path.Combine(Path.GetTempPath(), "qz-rights-log.txt") };
                tvt.chargeMessage(Path.Combine(AppContext.BaseDirectory, "languages", file));
                // EcranDatabaseProperties_UserRights reads "order,type,right,label"; RightsTemplateSelector shows type 0 as a comment
                int max = int.Parse(tvt.getMessage(999));
                for (int i = 0; i < max; i++)
                    Assert.NotEqual(0, int.Parse(tvt.getMessage(1000 + i).Split(',')[1]));
            }
        }
    }
}
