// Stand-in for SharpFont (FreeType): a font file's family and style names, read from the naming table of a
// TrueType or OpenType file (.ttf, .otf, and the first font of a .ttc).
using System;
using System.IO;
using System.Text;

namespace SharpFont
{
    public class Library : IDisposable
    {
        /// <summary>
        /// This Dispose does nothing, whereas SharpFont's Library releases its FreeType library
        /// instance when disposed.
        /// </summary>
        public void Dispose() { }
    }

    public class Face : IDisposable
    {
        public Face(Library library, string path) : this(library, path, 0) { }

        /// <summary>
        /// faceIndex is ignored, so a .ttc always yields its first font here; SharpFont's Face
        /// opens the face at that index.
        /// </summary>
        public Face(Library library, string path, int faceIndex)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
                ReadNames(reader);
        }

        public string FamilyName { get; private set; } = "?";
        public string StyleName { get; private set; } = "?";

        private static ushort U16(BinaryReader r) { byte[] b = r.ReadBytes(2); return (ushort)(b[0] << 8 | b[1]); }
        private static uint U32(BinaryReader r) { byte[] b = r.ReadBytes(4); return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]); }

        private void ReadNames(BinaryReader r)
        {
            uint tag = U32(r);
            if (tag == 0x74746366) // 'ttcf': a collection, its first font
            {
                U32(r); U32(r);
                r.BaseStream.Position = U32(r);
                U32(r);
            }
            ushort tables = U16(r);
            r.BaseStream.Position += 6;
            for (int i = 0; i < tables; i++)
            {
                uint t = U32(r); U32(r);
                uint offset = U32(r); U32(r);
                if (t == 0x6E616D65) { ReadNameTable(r, offset); return; } // 'name'
            }
            // FreeType also opens fonts that are not TrueType or OpenType files, such as Type 1
            // fonts, but this stub throws for any file without a naming table.
            throw new InvalidDataException("No naming table in the font file.");
        }

        private void ReadNameTable(BinaryReader r, uint tableOffset)
        {
            r.BaseStream.Position = tableOffset;
            U16(r);
            ushort count = U16(r);
            ushort stringOffset = U16(r);
            string family = null, style = null, macFamily = null, macStyle = null;
            for (int i = 0; i < count; i++)
            {
                ushort platform = U16(r), encoding = U16(r), language = U16(r), nameId = U16(r), length = U16(r), offset = U16(r);
                if (nameId != 1 && nameId != 2) continue;
                long back = r.BaseStream.Position;
                r.BaseStream.Position = tableOffset + stringOffset + offset;
                byte[] raw = r.ReadBytes(length);
                r.BaseStream.Position = back;
                if (platform == 3 || platform == 0)
                {
                    if (platform == 3 && language != 0x409 && (nameId == 1 ? family : style) != null) continue;
                    string s = Encoding.BigEndianUnicode.GetString(raw);
                    if (nameId == 1) family = s; else style = s;
                }
                else if (platform == 1 && encoding == 0)
                {
                    string s = Encoding.Latin1.GetString(raw);
                    if (nameId == 1) macFamily = s; else macStyle = s;
                }
            }
            FamilyName = family ?? macFamily ?? "?";
            StyleName = style ?? macStyle ?? "?";
        }

        public void Dispose() { }
    }
}
