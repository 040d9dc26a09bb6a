// Stand-in for DevExpress.Office.Core (the office layout unit converters), written from the callers in 004.
using System;
using System.Drawing;

namespace DevExpress.Office {
	public enum DocumentLayoutUnit { Document }
}

namespace DevExpress.Office.Layout {
	/// <summary>
	/// Converts between layout units, screen pixels and points. A Document layout unit is 1/300 inch.
	/// </summary>
	public class DocumentLayoutUnitConverter {
		readonly float layoutUnitsPerInch;
		readonly float dpi;

		protected DocumentLayoutUnitConverter(float layoutUnitsPerInch, float dpi) {
			this.layoutUnitsPerInch = layoutUnitsPerInch;
			this.dpi = dpi;
		}

		public static DocumentLayoutUnitConverter Create(DocumentLayoutUnit unit, float dpi) {
			switch (unit) {
				case DocumentLayoutUnit.Document: return new DocumentLayoutUnitConverter(300, dpi);
				default: throw new ArgumentException("Unknown layout unit " + unit);
			}
		}

		public int PixelsToLayoutUnits(int pixels) {
			return (int)Math.Round(pixels * layoutUnitsPerInch / dpi);
		}
		public int PixelsToLayoutUnits(int pixels, float dpi) {
			return (int)Math.Round(pixels * layoutUnitsPerInch / dpi);
		}
		public int LayoutUnitsToPixels(int value) {
			return (int)Math.Round(value * dpi / layoutUnitsPerInch);
		}
		public float PointsToLayoutUnitsF(float points) {
			return points * layoutUnitsPerInch / 72f;
		}
		/// <summary>Pixels of a 96 DPI screen, scaled to the given DPI, in layout units.</summary>
		public int Pixels96DPIToLayoutUnits(int pixels, float dpi) {
			return PixelsToLayoutUnits((int)Math.Round(pixels * dpi / 96f), dpi);
		}
		/// <summary>Fonts of this layout are sized in points.</summary>
		public float PointsToFontUnitsF(float points) {
			return points;
		}
	}
}
