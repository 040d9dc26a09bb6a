// Stand-in for DevExpress.Spreadsheet.Core (the DevExpress.Spreadsheet shape text API), written from the callers in 004.
using System.Collections.Generic;
using System.Drawing;

namespace DevExpress.Spreadsheet {
	public enum ScriptType { None, Superscript, Subscript }
	public enum ShapeTextUnderlineType { None }
	public enum ShapeTextStrikeType { None }
	public enum ShapeTextCapsType { None }
	public enum ShapeFillType { None }
	public enum ShapeLineCompoundType { Single }
	public enum ShapeLineDashing { Dash }
	public enum ShapeLineEndCapStyle { Square }
	public enum ShapeLineJoinStyle { Bevel }
	public enum ShapeTextReadingOrderType { LeftToRight }
	public enum ShapeTextParagraphAlignment { Left, Center, Right }
	public enum ShapeGradientType { Linear }
	public enum ShapeFillPatternType { None }

	public class GradientStopInfo { }
	public class SpreadsheetImageSource { }
	public interface ShapeSolidFill { }
	public interface ShapeGradientFill { }
	public interface ShapePatternFill { }
	public interface ShapePictureFill { }
	public interface ShapeFormatBase { }
	public interface ShapeTextRange { }
	public interface ShapeTextParagraphFormat { }

	public interface ShapeTextFont {
		bool Auto { get; }
		string Name { get; set; }
		double Size { get; set; }
		bool Bold { get; set; }
		bool Italic { get; set; }
		ScriptType Script { get; set; }
		ShapeTextUnderlineType UnderlineType { get; set; }
		ShapeTextStrikeType StrikeType { get; set; }
		ShapeTextCapsType CapsType { get; set; }
		Color Color { get; set; }
		void SetAuto();
	}

	public interface ShapeOutlineFill {
		ShapeFillType FillType { get; }
		ShapeSolidFill SolidFill { get; }
		ShapeGradientFill GradientFill { get; }
		void SetAutoFill();
		void SetNoFill();
		void SetSolidFill(Color color);
		void SetGradientFill(ShapeGradientType gradientType, IList<GradientStopInfo> gradientStops);
		void SetGradientFill(ShapeGradientType gradientType, Color firstColor, Color lastColor);
	}

	public interface ShapeFill : ShapeOutlineFill {
		ShapePatternFill PatternFill { get; }
		ShapePictureFill PictureFill { get; }
		void SetPatternFill(Color foregroundColor, Color backgroundColor, ShapeFillPatternType patternType);
		void SetPictureFill(Image image);
		void SetPictureFill(string filename);
		void SetPictureFill(SpreadsheetImageSource imageSource);
	}

	public interface ShapeOutline {
		double Width { get; set; }
		ShapeLineCompoundType CompoundType { get; set; }
		ShapeLineDashing Dashing { get; set; }
		ShapeLineEndCapStyle CapType { get; set; }
		ShapeLineJoinStyle JoinType { get; set; }
		double MiterLimit { get; set; }
	}
}
