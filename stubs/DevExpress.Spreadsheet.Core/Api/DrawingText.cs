// Stand-in for the drawing text model (DevExpress.Office.Drawing) that the spreadsheet's shapes hold, written from
// the callers in 004; kept in DevExpress.Spreadsheet.Core beside the shape API and the model it exchanges values with.
using System.Collections.Generic;
using DevExpress.Spreadsheet;
using DevExpress.XtraSpreadsheet.Model;

namespace DevExpress.Office.Drawing {
	public enum DrawingTextSpacingValueType { Percent, Points }

	public interface IDrawingTextParagraphPropertiesOptions {
		bool HasIndent { get; }
		bool HasLeftMargin { get; }
		bool HasRightMargin { get; }
	}

	public class DrawingTextCharacterOptions {
		public bool HasFontSize { get; set; }
		public bool HasBold { get; set; }
		public bool HasItalic { get; set; }
		public bool HasBaseline { get; set; }
		public bool HasUnderline { get; set; }
		public bool HasStrikethrough { get; set; }
		public bool HasCaps { get; set; }
	}

	public class DrawingTextCharacterProperties {
		public DrawingTextCharacterProperties() {
			Options = new DrawingTextCharacterOptions();
		}
		public DrawingTextCharacterOptions Options { get; private set; }
		public object Latin { get; set; }
		public object Fill { get; set; }
		public object Outline { get; set; }
		public int FontSize { get; set; }
		public bool Bold { get; set; }
		public bool Italic { get; set; }
		public int Baseline { get; set; }
		public int Underline { get; set; }
		public int Strikethrough { get; set; }
		public int Caps { get; set; }
		public void CopyFrom(DrawingTextCharacterProperties value) {
			Options = new DrawingTextCharacterOptions {
				HasFontSize = value.Options.HasFontSize, HasBold = value.Options.HasBold, HasItalic = value.Options.HasItalic, HasBaseline = value.Options.HasBaseline,
				HasUnderline = value.Options.HasUnderline, HasStrikethrough = value.Options.HasStrikethrough, HasCaps = value.Options.HasCaps
			};
			Latin = value.Latin; Fill = value.Fill; Outline = value.Outline; FontSize = value.FontSize; Bold = value.Bold; Italic = value.Italic;
			Baseline = value.Baseline; Underline = value.Underline; Strikethrough = value.Strikethrough; Caps = value.Caps;
		}
	}

	public class DrawingTextSpacing {
		public DrawingTextSpacingValueType Type { get; set; }
		public int Value { get; set; }
	}

	public class DrawingTextSpacings {
		public DrawingTextSpacings() {
			SpaceBefore = new DrawingTextSpacing();
			SpaceAfter = new DrawingTextSpacing();
			Line = new DrawingTextSpacing();
		}
		public DrawingTextSpacing SpaceBefore { get; private set; }
		public DrawingTextSpacing SpaceAfter { get; private set; }
		public DrawingTextSpacing Line { get; private set; }
	}

	public class DrawingTextMargin {
		float left, right;
		public bool HasLeft { get; private set; }
		public bool HasRight { get; private set; }
		public float Left { get { return left; } set { left = value; HasLeft = true; } }
		public float Right { get { return right; } set { right = value; HasRight = true; } }
	}

	public class DrawingTextParagraphProperties : IDrawingTextParagraphPropertiesOptions {
		float indent;
		public DrawingTextParagraphProperties() {
			Margin = new DrawingTextMargin();
			Spacings = new DrawingTextSpacings();
		}
		public ShapeTextParagraphAlignment TextAlignment { get; set; }
		public float Indent { get { return indent; } set { indent = value; HasIndent = true; } }
		public int TextIndentLevel { get; set; }
		public DrawingTextMargin Margin { get; private set; }
		public DrawingTextSpacings Spacings { get; private set; }
		public bool HasIndent { get; private set; }
		public bool HasLeftMargin { get { return Margin.HasLeft; } }
		public bool HasRightMargin { get { return Margin.HasRight; } }
		public void CopyFrom(DrawingTextParagraphProperties value) {
			TextAlignment = value.TextAlignment;
			indent = value.indent;
			HasIndent = value.HasIndent;
			TextIndentLevel = value.TextIndentLevel;
			if (value.HasLeftMargin) Margin.Left = value.Margin.Left;
			if (value.HasRightMargin) Margin.Right = value.Margin.Right;
			Spacings.SpaceBefore.Type = value.Spacings.SpaceBefore.Type; Spacings.SpaceBefore.Value = value.Spacings.SpaceBefore.Value;
			Spacings.SpaceAfter.Type = value.Spacings.SpaceAfter.Type; Spacings.SpaceAfter.Value = value.Spacings.SpaceAfter.Value;
			Spacings.Line.Type = value.Spacings.Line.Type; Spacings.Line.Value = value.Spacings.Line.Value;
		}
	}

	public interface IDrawingTextRun {
		string Text { get; }
		DrawingTextCharacterProperties RunProperties { get; }
	}

	public class DrawingTextRun : IDrawingTextRun {
		public DrawingTextRun(DocumentModel documentModel, string text) {
			DocumentModel = documentModel;
			Text = text;
			RunProperties = new DrawingTextCharacterProperties();
		}
		public DocumentModel DocumentModel { get; private set; }
		public string Text { get; set; }
		public DrawingTextCharacterProperties RunProperties { get; private set; }
		public void CopyFrom(DrawingTextRun value) {
			RunProperties.CopyFrom(value.RunProperties);
		}
	}

	public class DrawingTextParagraph {
		public DrawingTextParagraph(DocumentModel documentModel) {
			DocumentModel = documentModel;
			Runs = new List<IDrawingTextRun>();
			ParagraphProperties = new DrawingTextParagraphProperties();
			EndRunProperties = new DrawingTextCharacterProperties();
		}
		public DocumentModel DocumentModel { get; private set; }
		public List<IDrawingTextRun> Runs { get; private set; }
		public DrawingTextParagraphProperties ParagraphProperties { get; private set; }
		public DrawingTextCharacterProperties EndRunProperties { get; private set; }
		public bool ApplyParagraphProperties { get; set; }
		public bool ApplyEndRunProperties { get; set; }
		/// <summary>Spacings in hundredths of a point; a spacing in percent gives 0.</summary>
		public int GetSpacingBeforePoints() { return Points(ParagraphProperties.Spacings.SpaceBefore); }
		public int GetSpacingAfterPoints() { return Points(ParagraphProperties.Spacings.SpaceAfter); }
		public int GetLineSpacingPoints() { return Points(ParagraphProperties.Spacings.Line); }
		static int Points(DrawingTextSpacing spacing) {
			return spacing.Type == DrawingTextSpacingValueType.Points ? spacing.Value : 0;
		}
		/// <summary>Cuts the run in two at the offset; the second part keeps the run's formatting. An offset at either end does nothing.</summary>
		public void SplitRun(int runIndex, int offset) {
			DrawingTextRun run = Runs[runIndex] as DrawingTextRun;
			if (run == null || offset <= 0 || offset >= run.Text.Length)
				return;
			DrawingTextRun second = new DrawingTextRun(DocumentModel, run.Text.Substring(offset));
			second.CopyFrom(run);
			run.Text = run.Text.Substring(0, offset);
			Runs.Insert(runIndex + 1, second);
		}
	}

	public class DrawingTextParagraphCollection : List<DrawingTextParagraph> { }

	public class DrawingText {
		public DrawingText(DocumentModel documentModel) {
			DocumentModel = documentModel;
			Paragraphs = new DrawingTextParagraphCollection();
		}
		public DocumentModel DocumentModel { get; private set; }
		public DrawingTextParagraphCollection Paragraphs { get; private set; }
	}
}

namespace DevExpress.XtraSpreadsheet.API.Native.Implementation {
	using DevExpress.Office.Drawing;

	/// <summary>API units: points; model units: twips.</summary>
	public class NativeWorkbook {
		public float ModelUnitsToUnitsF(float value) { return value / 20f; }
		public float UnitsToModelUnitsF(float value) { return value * 20f; }
	}

	public class NativeShapeText {
		public NativeShapeText(NativeWorkbook nativeWorkbook, DrawingText modelShapeText) {
			NativeWorkbook = nativeWorkbook;
			ModelShapeText = modelShapeText;
			IsValid = true;
		}
		public NativeWorkbook NativeWorkbook { get; private set; }
		public DrawingText ModelShapeText { get; private set; }
		public bool IsValid { get; set; }
	}
}
