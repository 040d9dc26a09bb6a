using System;
using System.Data;
using System.IO;
using QuaviZo.sources;
using Xunit;

namespace QuaviZo.Tests
{
    /// <summary>A file sent to the server by the transfer window, and the media information the EveryWhere tab lists.</summary>
    public class TransfersAndScreensTests
    {
        [Fact]
        public void AnUploadCarriesTheFileBytesAsTheServerReadsThem()
        {
            // App.transfereFichier sends a file through command 63 as zipBytes packs it: its length, then the BZip2 bytes
            byte[] file = new byte[3000];
            for (int i = 0; i < file.Length; i++) file[i] = (byte)(255 - i % 7);
            byte[] z = new masterTVTClass().zipBytes(file);

            Assert.Equal(file.Length, BitConverter.ToInt32(z, 0));
            using (MemoryStream back = new MemoryStream())
            {
                using (ICSharpCode.SharpZipLib.BZip2.BZip2InputStream bz2 = new ICSharpCode.SharpZipLib.BZip2.BZip2InputStream(new MemoryStream(z, 4, z.Length - 4)))
                    bz2.CopyTo(back);
                Assert.Equal(file, back.ToArray());
            }
        }

        [Fact]
        public void MediasInfoRowsKeepTheirDatesAndSkipNulls()
        {
            // App.getMediasInfoSQL reads table MediasInfo into the rows of specificOptions19 through readRowSQL
            DataTable t = new DataTable();
            t.Columns.Add("idTVT", typeof(int));
            t.Columns.Add("filename", typeof(string));
            t.Columns.Add("startD", typeof(DateTime));
            t.Columns.Add("endD", typeof(DateTime));
            t.Rows.Add(12, "clip.mp4", new DateTime(2024, 5, 2, 10, 30, 0), DBNull.Value);
            using (DataTableReader r = t.CreateDataReader())
            {
                Assert.True(r.Read());
                BraraLinResponseMediasInfoEVW m = BraraLinLocalDatabase.readRowSQL<BraraLinResponseMediasInfoEVW>(r);
                Assert.Equal(new DateTime(2024, 5, 2, 10, 30, 0), m.maDate);
                Assert.Null(m.endD);
                Assert.Equal("12", m.Diffuseur);
                Assert.Equal("clip.mp4", m.maFile);
            }
        }
    }
}
