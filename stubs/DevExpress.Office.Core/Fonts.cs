// Stand-in for DevExpress.Office.Core (fonts, their cache and text measuring, office bricks), written from the callers
// in 004. Text is measured from the font's size, not rendered: each character is taken as wide as a digit.
using System;
using System.Collections.Generic;
using System.Drawing;
using DevExpress.Office.Layout;
using DevExpress.XtraPrinting;

namespace DevExpress.Office.Drawing {
	public enum HorizontalAlignment { Left, Center, Right }
	public enum VerticalAlignment { Top, Center, Bottom }

	public class FontInfo {
		public FontInfo(string name, float sizeInPoints, bool bold, bool italic, bool underline, bool strikeout, int textRotation) {
			Name = name;
			SizeInPoints = sizeInPoints;
			Bold = bold;
			Italic = italic;
			Underline = underline;
			Strikeout = strikeout;
			TextRotation = textRotation;
		}
		public string Name { get; private set; }
		public float SizeInPoints { get; private set; }
		public bool Bold { get; private set; }
		public bool Italic { get; private set; }
		public bool Underline { get; private set; }
		public bool Strikeout { get; private set; }
		public int TextRotation { get; private set; }
		/// <summary>Width of the widest digit, in points: about half the font size.</summary>
		public float MaxDigitWidth { get { return SizeInPoints / 2; } }
		public Font Font {
			get {
				FontStyle style = (Bold ? FontStyle.Bold : 0) | (Italic ? FontStyle.Italic : 0) | (Underline ? FontStyle.Underline : 0) | (Strikeout ? FontStyle.Strikeout : 0);
				return new Font(Name, SizeInPoints, style, GraphicsUnit.Point);
			}
		}
	}

	public class FontCharacterSet {
		/// <summary>
		/// Unlike DevExpress, which checks the glyphs of the font, this stub counts any character
		/// below U+0250 as present and treats all others as absent.
		/// </summary>
		public bool ContainsChar(char ch) {
			return ch < 0x0250;
		}
	}

	public class TextMeasurer {
		public Size MeasureString(string text, FontInfo fontInfo) {
			return new Size((int)Math.Ceiling((text ?? string.Empty).Length * fontInfo.MaxDigitWidth), (int)Math.Ceiling(fontInfo.SizeInPoints * 1.2f));
		}
	}

	/// <summary>Fonts by index; a font is added the first time it is asked for.</summary>
	public class FontCache {
		readonly List<FontInfo> fonts = new List<FontInfo>();
		public FontCache() {
			Measurer = new TextMeasurer();
		}
		public TextMeasurer Measurer { get; private set; }
		public FontInfo this[int index] { get { return fonts[index]; } }
		/// <summary>
		/// The font name is ignored, so every font gets the same character set.
		/// </summary>
		public FontCharacterSet GetFontCharacterSet(string fontName) {
			return new FontCharacterSet();
		}
		/// <summary>
		/// This stub returns the requested font unchanged, so it never finds a substitute, while
		/// DevExpress looks for a font that has the character.
		/// </summary>
		public string FindSubstituteFont(string fontName, char ch) {
			return fontName;
		}
		/// <summary>doubleFontSize is in half points.</summary>
		public int CalcNormalFontIndex(string fontName, int doubleFontSize, bool bold, bool italic, bool strikeout, bool underline, int textRotation) {
			FontInfo font = new FontInfo(fontName, doubleFontSize / 2f, bold, italic, underline, strikeout, textRotation);
			int index = fonts.FindIndex(f => f.Name == font.Name && f.SizeInPoints == font.SizeInPoints && f.Bold == bold && f.Italic == italic &&
				f.Strikeout == strikeout && f.Underline == underline && f.TextRotation == textRotation);
			if (index >= 0)
				return index;
			fonts.Add(font);
			return fonts.Count - 1;
		}
	}
}

namespace DevExpress.Office.Printing {
	public class OfficeImageBrick : VisualBrick {
		public OfficeImageBrick(DocumentLayoutUnitConverter unitConverter) {
			UnitConverter = unitConverter;
		}
		public DocumentLayoutUnitConverter UnitConverter { get; private set; }
		public Image Image { get; set; }
		public ImageSizeMode SizeMode { get; set; }
		public bool DisposeImage { get; set; }
	}

	public class OfficeTextBrick : TextBrick {
		public OfficeTextBrick(DocumentLayoutUnitConverter unitConverter) {
			UnitConverter = unitConverter;
		}
		public DocumentLayoutUnitConverter UnitConverter { get; private set; }
	}
}
