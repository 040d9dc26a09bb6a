using System.Collections.Generic;
using System.IO;

namespace QuaviZo.sources
{
    /// <summary>
    /// A page template (e-design form): the design it fills, its options (var1 bits 8 and 16,
    /// var4 bit 1, set in PageEditProperties) and its fields, as the page editor shows them.
    /// </summary>
    public class TVTTemplateDef
    {
        public string design = "";
        public int var1 = 0;
        public int var4 = 0;
        public List<TVTTemplateDefField> fields = new List<TVTTemplateDefField>();

        /// <summary>
        /// Reads a template file; a design path kept relative is made absolute under baseDir.
        /// Null when the file cannot be read.
        /// </summary>
        public TVTTemplateDef load(string filename, string baseDir)
        {
            TVTTemplateDef t = xmlSerial.load<TVTTemplateDef>(filename);
            if (t != null && !string.IsNullOrEmpty(t.design) && !string.IsNullOrEmpty(baseDir)
                && !t.design.StartsWith("\\\\") && t.design.IndexOf(':') < 0)
                t.design = baseDir.TrimEnd('\\') + "\\" + t.design.TrimStart('\\');
            return t;
        }
    }

    /// <summary>The same template under its second name.</summary>
    public class TELREVEXTemplateDef : TVTTemplateDef
    {
    }

    /// <summary>
    /// One field of a page template, as the page editor shows it: its text Content (and its HTML,
    /// custom and plain-text forms), an image source (ISource, picture id IVar9, type IVar2, size
    /// IVar4 x IVar5), the choices of a list field (lr), the record it belongs to (curEnreg) and
    /// its options (var1 bits, vars2 the default RTF, vars4 the marker, var10 the background RGB,
    /// modeBDD 1 plain text). The editors read it under both names (PageRTF as TELREVEXTemplateDefField,
    /// PageCombo and PageImage as TVTTemplateDefField), so each field is both.
    /// </summary>
    public class TELREVEXTemplateDefField
    {
        public string Content = "";
        public string ContentHTML = "";
        public string ContentCustom = "";
        public string ContentText = "";
        public string ISource = "";
        public int IVar2 = 0;
        public int IVar4 = 0;
        public int IVar5 = 0;
        public int IVar9 = 0;
        public int var1 = 0;
        public int var3 = 0;
        public uint var10 = 0;
        public string vars2 = "";
        public string vars4 = "";
        public int curEnreg = 0;
        public int modeBDD = 0;
        public List<RensListe> lr = new List<RensListe>();
    }

    /// <summary>The same field under its first name.</summary>
    public class TVTTemplateDefField : TELREVEXTemplateDefField
    {
    }
}
