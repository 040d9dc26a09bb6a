/*
 * Works out where a cell's text is drawn inside its bounds and which GDI+ StringFormat draws it. A
 * static table, built once, holds a StringFormat for each combination of horizontal alignment,
 * vertical alignment and wrapping, and PrepareStringFormat looks one up. CreateTextBounds picks an
 * indent style for the cell and trims the bounds through the matching alignment method, using a
 * font-based column gap and indent widths. It then shifts the bounds for subscript or superscript.
 * Sizes pass through the behaviour given to UpdateBehaviour, so that call must come before
 * CreateTextBounds, CalcColumnGap or CalculateTextWidth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Office.Drawing;
using DevExpress.XtraSpreadsheet.Model;
using System.Drawing;
using System.Drawing.Drawing2D;
using DevExpress.Office.Utils;
using DevExpress.Office.Model;
using DevExpress.Export.Xl;
using DevExpress.XtraSpreadsheet.Layout;
using DevExpress.XtraSpreadsheet.Layout.Engine;
using DevExpress.Office.Layout;
using DevExpress.Spreadsheet;
namespace DevExpress.XtraSpreadsheet.TileLayout {
	#region TextBoundsCalculator
	public class TextBoundsCalculator {
		/// <summary>
		/// Shared by every instance and filled once when the type initializes; the StringFormat
		/// objects it returns are shared by all callers, so they must not be altered.
		/// </summary>
		static Dictionary<int, StringFormat> stringFormats = PopulateStringFormats();
		static Dictionary<int, StringFormat> PopulateStringFormats() {
			Dictionary<int, StringFormat> results = new Dictionary<int, StringFormat>();
			// An i of 0 builds the non-wrapping formats and 1 the wrapping ones. The inner loops
			// run each alignment enum from its first to its last listed member, and Add would
			// throw if two combinations ever produced the same key.
			for (int i = 0; i <= 1; i++) {
				for (XlHorizontalAlignment hAlign = XlHorizontalAlignment.General; hAlign <= XlHorizontalAlignment.Distributed; hAlign++) {
					for (XlVerticalAlignment vAlign = XlVerticalAlignment.Top; vAlign <= XlVerticalAlignment.Distributed; vAlign++) {
						int hashCode = CalculateAlignmentHash(hAlign, vAlign, i != 0);
						StringFormat value = CreateStringFormat(hAlign, vAlign, i != 0);
						results.Add(hashCode, value);
					}
				}
			}
			return results;
		}
		/// <summary>
		/// Packs the vertical alignment into the low three bits, the horizontal alignment above
		/// them and a no-wrap flag at bit 6. For example, horizontal 2 and vertical 1 without
		/// wrapping give 2&lt;&lt;3 | 1 | 64 = 81. Keys stay distinct only while each alignment
		/// value fits in three bits.
		/// </summary>
		static int CalculateAlignmentHash(XlHorizontalAlignment horizontalAlignment, XlVerticalAlignment verticalAlignment, bool wrapText) {
			return (int)horizontalAlignment << 3 | (int)verticalAlignment | (wrapText ? 0 : 1) << 6;
		}
		static StringFormat CreateStringFormat(XlHorizontalAlignment horizontalAlignment, XlVerticalAlignment verticalAlignment, bool wrapText) {
			// Clones the typographic base so the shared GenericTypographic instance stays
			// untouched. NoClip lets text show past the layout rectangle, and clearing LineLimit
			// lets a partly fitting last line be drawn.
			StringFormat result = (StringFormat)StringFormat.GenericTypographic.Clone();
			result.FormatFlags |= StringFormatFlags.NoClip;
			result.FormatFlags &= ~StringFormatFlags.LineLimit;
			result.Alignment = ConvertHorizontalAlignment(horizontalAlignment);
			result.LineAlignment = ConvertVerticalAlignment(verticalAlignment);
			// Wrapping is controlled only by NoWrap: clearing it lets GDI+ wrap at the rectangle's
			// width.
			if (wrapText) {
				result.FormatFlags &= ~StringFormatFlags.NoWrap;
			}
			else
				result.FormatFlags |= StringFormatFlags.NoWrap;
			return result;
		}
		/// <summary>
		/// General, Left and Distributed draw from the near edge, and any unlisted value also falls
		/// back to Near.
		/// </summary>
		static StringAlignment ConvertHorizontalAlignment(XlHorizontalAlignment horizontalAlignment) {
			switch (horizontalAlignment) {
				case XlHorizontalAlignment.General:
				case XlHorizontalAlignment.Left:
				case XlHorizontalAlignment.Distributed:
					return StringAlignment.Near;
				case XlHorizontalAlignment.Center:
				case XlHorizontalAlignment.CenterContinuous:
					return StringAlignment.Center;
				case XlHorizontalAlignment.Right:
					return StringAlignment.Far;
				default:
					break;
			}
			return StringAlignment.Near;
		}
		/// <summary>
		/// Justify maps to the top and Distributed to the centre; unlike the horizontal case, an
		/// unlisted value falls back to Far, the bottom.
		/// </summary>
		static StringAlignment ConvertVerticalAlignment(XlVerticalAlignment verticalAlignment) {
			switch (verticalAlignment) {
				case XlVerticalAlignment.Top:
				case XlVerticalAlignment.Justify:
					return StringAlignment.Near;
				case XlVerticalAlignment.Center:
				case XlVerticalAlignment.Distributed:
					return StringAlignment.Center;
				case XlVerticalAlignment.Bottom:
					return StringAlignment.Far;
				default:
					break;
			}
			return StringAlignment.Far;
		}
		readonly DocumentModel documentModel;
		ILayoutCalculatorBehaviour layoutCalculatorBehaviour;
		public TextBoundsCalculator(DocumentModel documentModel) {
			this.documentModel = documentModel;
		}
		DocumentModel DocumentModel { get { return documentModel; } }
		ILayoutCalculatorBehaviour LayoutCalculatorBehaviour { get { return layoutCalculatorBehaviour; } }
		DocumentLayoutUnitConverter UnitConverter { get { return documentModel.LayoutUnitConverter; } }
		public void UpdateBehaviour(ILayoutCalculatorBehaviour behaviour) {
			layoutCalculatorBehaviour = behaviour;
		}
		/// <summary>
		/// The steps run in a fixed order: indent type, column gap, horizontal trimming, then the
		/// vertical script offset, which only moves Y and never changes the height.
		/// </summary>
		public Rectangle CreateTextBounds(Rectangle bounds, LayoutTileCell cell) {
			DisplayTextIndentType textType = GetTextIndentType(cell);
			PrecalculatedFormatting format = cell.DisplayFormat;
			FontInfo fontInfo = format.FontInfo;
			LayoutCellAlignment alignment = format.Alignment;
			int columnGap = CalcColumnGap(format);
			Rectangle result = ApplyHorizontalAlignment(cell, bounds, alignment.Horizontal, Math.Max((byte)0, alignment.Indent), textType, columnGap);
			int subscriptOrSuperscriptVerticalOffset = SubscriptSuperscriptOffsetCalculator.CalculateSubscriptOrSuperScriptOffset(DocumentModel, fontInfo, format.Font.Script, alignment.Vertical);
			subscriptOrSuperscriptVerticalOffset = LayoutCalculatorBehaviour.ConvertUnit(subscriptOrSuperscriptVerticalOffset);
			result.Y += subscriptOrSuperscriptVerticalOffset;
			return result;
		}
		/// <summary>
		/// An icon-set indent wins over a pivot indent when both apply; the behaviour, if one is
		/// set, may then replace the chosen type.
		/// </summary>
		DisplayTextIndentType GetTextIndentType(LayoutTileCell cell) {
			DisplayTextIndentType type = DisplayTextIndentType.Normal;
			if (cell.PaintedCFInfo != null && cell.PaintedCFInfo.HasIconSetIndent)
				type = DisplayTextIndentType.Icon;
			else if (cell.PivotLayoutCellInfo != null && cell.PivotLayoutCellInfo.Indent)
				type = DisplayTextIndentType.Pivot;
			if (layoutCalculatorBehaviour != null)
				return layoutCalculatorBehaviour.PrepareDisplayTextIndent(type);
			return type;
		}
		/// <summary>
		/// Uses a quarter of the font's widest digit, rounded up, with a floor of 2 before unit
		/// conversion: a digit width of 11 gives ceil(2.75) = 3, and 5 gives ceil(1.25) = 2.
		/// </summary>
		public int CalcColumnGap(PrecalculatedFormatting format) {
			float wch = format.FontInfo.MaxDigitWidth;
			int colGap = (int)Math.Ceiling(wch / 4);
			if (colGap < 2)
				colGap = 2;
			return LayoutCalculatorBehaviour.ConvertUnit(colGap);
		}
		Rectangle ApplyHorizontalAlignment(LayoutTileCell cell, Rectangle bounds, XlHorizontalAlignment horizontalAlignment, int indent, DisplayTextIndentType indentType, int gapSize) {
			switch (indentType) {
				case DisplayTextIndentType.Pivot:
					return ApplyHorizontalAlignmentPivot(cell, bounds, horizontalAlignment, indent, gapSize);
				case DisplayTextIndentType.Icon:
					return ApplyHorizontalAlignmentIcon(bounds, horizontalAlignment, indent, gapSize);
				default:
					return ApplyHorizontalAlignmentNormal(bounds, horizontalAlignment, indent, gapSize);
			}
		}
		/// <summary>
		/// Right-aligned text keeps its X and loses gap plus indent from the width, leaving that
		/// space at the right edge. Centred text ignores both gap and indent. Every other alignment
		/// moves X right by the gap, one extra unit and the indent: with X 0, width 64, gap 2 and
		/// no indent, the text gets X 3 and width 61. Widths are clamped at 0 for narrow cells.
		/// </summary>
		Rectangle ApplyHorizontalAlignmentNormal(Rectangle bounds, XlHorizontalAlignment horizontalAlignment, int indent, int gapSize) {
			// A level of 0 is used as it is; any other level becomes a width based on the default
			// font.
			if (indent != 0)
				indent = GetIndentValue(indent, DisplayTextIndentType.Normal);
			switch (horizontalAlignment) {
				case XlHorizontalAlignment.Right:
					bounds.Width = Math.Max(0, bounds.Width - gapSize - indent);
					break;
				case XlHorizontalAlignment.CenterContinuous:
				case XlHorizontalAlignment.Center:
					break;
				default:
					bounds.X += gapSize + 1 + indent;
					bounds.Width = Math.Max(0, bounds.Width - gapSize - 1 - indent);
					break;
			}
			return bounds;
		}
		/// <summary>
		/// Reserves room for the pivot collapse button, 9 pixels at 96 DPI converted to layout
		/// units, with a gap on each side and the text indent before it, and only then applies the
		/// cell's alignment. The initial alignment decides how the indent is adjusted and whether a
		/// third gap is added.
		/// </summary>
		Rectangle ApplyHorizontalAlignmentPivot(LayoutTileCell cell, Rectangle bounds, XlHorizontalAlignment horizontalAlignment, int indent, int gapSize) {
			int textIndent = 0;
			if (indent != 0) {
				textIndent = GetIndentValue(indent, DisplayTextIndentType.Normal);
				if (cell.DisplayFormat.Alignment.InitialHorizontal == XlHorizontalAlignment.Left) {
					if (!cell.PivotLayoutCellInfo.FirstCollapseButton) {
						// Integer division: indent 2 with a text indent of 40 gives val = 2 * (40
						// / 2 / 2) = 20, so the text indent grows to 60.
						int val = indent * (textIndent / indent / 2);
						textIndent += val;
					}
				}
				else if (cell.DisplayFormat.Alignment.InitialHorizontal == XlHorizontalAlignment.Right) {
					if (cell.PivotLayoutCellInfo.CollapseButton)
						textIndent = 0;
					else {
						// Rounded up here: indent 2 with a text indent of 40 gives val = 2 *
						// ceil(10) = 20, leaving 20; a cell with a collapse button drops the
						// indent instead.
						int val = indent * (int)Math.Ceiling((double)textIndent / (double)indent / 2);
						textIndent -= val;
					}
				}
			}
			int x = bounds.X;
			int width = bounds.Width;
			int buttonWidth = UnitConverter.Pixels96DPIToLayoutUnits(9, DocumentModelBase<DocumentFormat>.Dpi);
			buttonWidth = LayoutCalculatorBehaviour.ConvertUnit(buttonWidth);
			// Offset from the left edge: one unit, the text indent, and the button with a gap on
			// each side, plus one more gap unless the initial alignment is right or centred.
			int newBoundsX = 1 + textIndent + gapSize + buttonWidth + gapSize;
			if (cell.DisplayFormat.Alignment.InitialHorizontal != XlHorizontalAlignment.Right &&
				cell.DisplayFormat.Alignment.InitialHorizontal != XlHorizontalAlignment.Center &&
				cell.DisplayFormat.Alignment.InitialHorizontal != XlHorizontalAlignment.CenterContinuous)
				newBoundsX += gapSize;
			x += newBoundsX;
			width -= newBoundsX;
			// Right-aligned text also gives up the gap and indent at the right edge. Centred text
			// loses the left offset, less one, again on the right, so the text's centre stays near
			// the cell's middle.
			if (horizontalAlignment == XlHorizontalAlignment.Right) {
				width -= gapSize + GetIndentValue(indent, DisplayTextIndentType.Normal);
			}
			else if (horizontalAlignment == XlHorizontalAlignment.Center || horizontalAlignment == XlHorizontalAlignment.CenterContinuous) {
				width -= (x - bounds.X - 1);
			}
			return new Rectangle(x, bounds.Y, width, bounds.Height);
		}
		/// <summary>
		/// Right-aligned text shifts right by the extra icon indent and loses that indent, the gap
		/// and any indent level from its width. Centred text shifts by half the extra indent and
		/// loses all of it, which trims half from each side. Other alignments move past an
		/// icon-type indent and the gap.
		/// </summary>
		Rectangle ApplyHorizontalAlignmentIcon(Rectangle bounds, XlHorizontalAlignment horizontalAlignment, int indent, int gapSize) {
			if (horizontalAlignment == XlHorizontalAlignment.Right) {
				int val = ConditionalFormattingIconIndentValueConverter.GetAdditionalIndent(UnitConverter);
				val = LayoutCalculatorBehaviour.ConvertUnit(val);
				bounds.X += val;
				bounds.Width = Math.Max(0, bounds.Width - val - gapSize);
				if (indent > 0)
					bounds.Width = Math.Max(0, bounds.Width - GetIndentValue(indent, DisplayTextIndentType.Normal));
			}
			else if (horizontalAlignment == XlHorizontalAlignment.Center || horizontalAlignment == XlHorizontalAlignment.CenterContinuous) {
				int val = ConditionalFormattingIconIndentValueConverter.GetAdditionalIndent(UnitConverter);
				val = LayoutCalculatorBehaviour.ConvertUnit(val);
				bounds.X += val / 2;
				bounds.Width = Math.Max(0, bounds.Width - val);
			}
			else {
				int val = GetIndentValue(indent, DisplayTextIndentType.Icon);
				bounds.X += val + gapSize;
				bounds.Width = Math.Max(0, bounds.Width - val - gapSize);
			}
			return bounds;
		}
		/// <summary>
		/// Indent widths always come from the document's default font, not the cell's own font, and
		/// then pass through the behaviour's unit conversion.
		/// </summary>
		int GetIndentValue(int indent, DisplayTextIndentType indentType) {
			int result = CellIndentValueBuilder.CreateIndent(UnitConverter, DocumentModel.GetDefaultFontInfo(), indent, indentType);
			return LayoutCalculatorBehaviour.ConvertUnit(result);
		}
		/// <summary>
		/// Wrapping applies only when the cell asks for it and holds text, so non-text values
		/// always get a no-wrap format. The lookup throws KeyNotFoundException for an alignment
		/// outside the ranges the static table was built from.
		/// </summary>
		public StringFormat PrepareStringFormat(LayoutTileCell cell) {
			LayoutCellAlignment alignment = cell.DisplayFormat.Alignment;
			int hash = CalculateAlignmentHash(alignment.Horizontal, alignment.Vertical, alignment.WrapText && cell.Value.IsText);
			return stringFormats[hash];
		}
		/// <summary>
		/// Measures the unrotated string, adjusts the size for the font's text rotation relative to
		/// the horizon, and returns only the converted width.
		/// </summary>
		public int CalculateTextWidth(string text, FontInfo fontInfo, FontCache fontCache) {
			Size textSize = fontCache.Measurer.MeasureString(text, fontInfo);
			textSize = RotatedTextUtils.ApplyRotationRelativeHorizon(textSize, fontInfo.TextRotation);
			return LayoutCalculatorBehaviour.ConvertUnit(textSize.Width);
		}
	}
	#endregion
}
