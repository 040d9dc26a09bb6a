/*
 * Exercises the XML files the media panels edit by writing them into a fresh temporary folder,
 * loading them through the model classes, editing, saving and loading again. The cinema page keeps
 * its cinema list inside the page parameters. The database is flattened into per-record edit
 * fields and folded back. The e-design template resolves its design path against a base folder on
 * load.
 */
using System.Collections.Generic;
using System.IO;
using QuaviZo.sources;
using Xunit;

namespace QuaviZo.Tests
{
    /// <summary>The media files the panels edit (cinema page, database, e-design template), read and written as the panels do.</summary>
    public class MediaFilesTests
    {
        /// <summary>
        /// Each call makes its own folder named with a new GUID, so tests share no files. A null
        /// xml only reserves the path, for a test that writes the file itself.
        /// </summary>
        private static string file(string name, string xml)
        {
            string dir = Path.Combine(Path.GetTempPath(), "quavizo-media-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string f = Path.Combine(dir, name);
            if (xml != null) File.WriteAllText(f, xml);
            return f;
        }

        [Fact]
        public void The_cinema_panel_keeps_its_cinemas_inside_the_page_file()
        {
            string f = file("cinemas.xml", "<TVTAwesomiumParams><type>0</type><var1>4</var1><command6>Town</command6><cinemas>"
                + "<Cinema><guid>P0671</guid><title>Le Rex</title></Cinema><Cinema><guid>C0159</guid><title>UGC</title></Cinema></cinemas></TVTAwesomiumParams>");
            TVTAwesomiumParams gp = new TVTAwesomiumParams().load(f);
            Assert.Equal(new[] { "Le Rex", "UGC" }, gp.cinemas.ConvertAll(c => c.title));
            gp.cinemas.Add(new Cinema { guid = "X1", title = "New" });
            gp.write(f);
            TVTAwesomiumParams back = new TVTAwesomiumParams().load(f);
            // The other page values come back unchanged beside the cinema list, which has grown
            // from two entries to three.
            Assert.Equal((0, 4, "Town", 3), (back.type, back.var1, back.command6, back.cinemas.Count));
        }

        [Fact]
        public void A_database_is_edited_record_by_record_and_saved_back_as_a_database()
        {
            string f = file("masterDb.xml", "<myXML><fields>"
                + "<myXMLField><name>title</name><type>text</type><records><myXMLRecord><val>Spring</val></myXMLRecord><myXMLRecord><val>Summer</val></myXMLRecord></records></myXMLField>"
                + "<myXMLField><name>picture</name><type>media</type><records><myXMLRecord><id>12</id><val>c:\\braralin\\videos\\a.jpg</val></myXMLRecord>"
                + "<myXMLRecord><id>13</id><val>c:\\braralin\\videos\\b.jpg</val></myXMLRecord></records></myXMLField></fields><previewDesignID>7</previewDesignID></myXML>");
            myXML db = new myXML().loadMyXML(f);
            // editFields gives one entry per record per database field, ordered by record and then
            // by field. Text fields carry the value in Content. Media fields carry the path in
            // ISource and the record id in IVar9. The expected strings keep only the file name of
            // the path.
            List<TVTTemplateDefField> l = db.editFields();
            Assert.Equal(new[] { "0 Spring", "0 a.jpg 12", "1 Summer", "1 b.jpg 13" },
                l.ConvertAll(x => x.curEnreg + " " + (x.ISource != "" ? Path.GetFileName(x.ISource.Replace('\\', '/')) + " " + x.IVar9 : x.Content)));
            // Every entry is a TELREVEXTemplateDefField, though the list is typed with the base
            // class.
            Assert.All(l, x => Assert.IsAssignableFrom<TELREVEXTemplateDefField>(x));
            l[2].Content = "Summer -20%";
            l[3].ISource = "c:\\braralin\\videos\\c.jpg";
            l[3].IVar9 = 14;
            // putEditFields writes Content back into text records, and ISource and IVar9 into the
            // val and id of media records. The reload confirms this and shows previewDesignID is
            // kept.
            db.putEditFields(l);
            db.saveMyXML(f, false, false);
            myXML back = new myXML().loadMyXML(f);
            Assert.Equal(new[] { "Spring", "Summer -20%" }, back.fields[0].records.ConvertAll(r => r.val));
            Assert.Equal(new[] { "12 c:\\braralin\\videos\\a.jpg", "14 c:\\braralin\\videos\\c.jpg" }, back.fields[1].records.ConvertAll(r => r.id + " " + r.val));
            Assert.Equal(7, back.previewDesignID);
        }

        [Fact]
        public void An_edesign_template_saves_its_fields_with_its_design()
        {
            string f = file("page.xml", null);
            TVTTemplateDef t = new TVTTemplateDef { design = "designs\\promo.emi", var1 = 8 };
            t.fields.Add(new TVTTemplateDefField { Content = "[[0]]Hello", var1 = 16 });
            t.fields.Add(new TVTTemplateDefField { ISource = "c:\\braralin\\videos\\a.jpg", IVar9 = 5 });
            xmlSerial.save(t, f);
            // load puts the base folder and a backslash before the stored relative design. A field
            // that has only a source comes back with an empty Content.
            TVTTemplateDef back = new TVTTemplateDef().load(f, "c:\\braralin");
            Assert.Equal("c:\\braralin\\designs\\promo.emi", back.design);
            Assert.Equal(new[] { "[[0]]Hello", "" }, back.fields.ConvertAll(x => x.Content));
            Assert.Equal(5, back.fields[1].IVar9);
            Assert.IsAssignableFrom<TELREVEXTemplateDefField>(back.fields[0]);
        }
    }
}
