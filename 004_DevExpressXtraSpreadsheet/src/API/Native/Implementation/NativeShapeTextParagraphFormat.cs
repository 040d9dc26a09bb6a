/*
 * Exposes paragraph formatting for a shape text range by reading and writing the paragraph
 * properties of the model paragraph. Indents pass through the workbook's unit conversion, and
 * spacings are stored as whole hundredths of a point through the two private converters. Spacing
 * setters set both the spacing type and its value inside one BeginUpdate/EndUpdate pair on the
 * paragraph's document model. Indent getters report 0 when the matching option flag is unset, and
 * reading order reports left-to-right and ignores assignment.
 */
using System;
using DevExpress.Office.Drawing;
using DevExpress.Spreadsheet;
using DevExpress.XtraSpreadsheet.Model;

namespace DevExpress.XtraSpreadsheet.API.Native.Implementation {
    internal class NativeShapeTextParagraphFormat : ShapeTextParagraphFormat
    {
        public NativeShapeTextParagraphFormat(NativeShapeTextRange nativeShapeTextRange)
        {
            NativeShapeTextRange = nativeShapeTextRange;
        }

        NativeShapeTextRange NativeShapeTextRange { get; }

        DrawingTextParagraph ModelParagraph => null;
                                               

        /// <summary>
        /// The workbook is reached through the range and its shape text; it supplies the unit
        /// conversions for the indent properties.
        /// </summary>
        NativeWorkbook NativeWorkbook => NativeShapeTextRange.NativeShapeText.NativeWorkbook;
        
        #region ShapeTextParagraphFormat
        public ShapeTextParagraphAlignment Alignment { get { return ModelParagraph.ParagraphProperties.TextAlignment; } set { ModelParagraph.ParagraphProperties.TextAlignment = value; } }
        /// <summary>
        /// Returns 0 when the properties carry no explicit indent, so an unset indent and a zero
        /// indent read the same.
        /// </summary>
        public float FirstLineIndent { get { return (((IDrawingTextParagraphPropertiesOptions)ModelParagraph.ParagraphProperties).HasIndent) ? NativeWorkbook.ModelUnitsToUnitsF(ModelParagraph.ParagraphProperties.Indent) : 0; }
                                        set { ModelParagraph.ParagraphProperties.Indent = NativeWorkbook.UnitsToModelUnitsF(value); }
        }
        /// <summary>
        /// The public level is one-based and the model level zero-based, so setting 1 stores 0 and
        /// reading 0 back gives 1.
        /// </summary>
        public int IndentLevel { get { return ModelParagraph.ParagraphProperties.TextIndentLevel + 1; } set { ModelParagraph.ParagraphProperties.TextIndentLevel = value - 1; } }
        /// <summary>
        /// Like FirstLineIndent, this returns 0 when no left margin flag is set; RightIndent below
        /// follows the same rule for the right margin.
        /// </summary>
        public float LeftIndent { get { return (((IDrawingTextParagraphPropertiesOptions)ModelParagraph.ParagraphProperties).HasLeftMargin) ? NativeWorkbook.ModelUnitsToUnitsF(ModelParagraph.ParagraphProperties.Margin.Left) : 0; }
                                  set { ModelParagraph.ParagraphProperties.Margin.Left = NativeWorkbook.UnitsToModelUnitsF(value); }
        }
        public float RightIndent { get { return (((IDrawingTextParagraphPropertiesOptions)ModelParagraph.ParagraphProperties).HasRightMargin) ? NativeWorkbook.ModelUnitsToUnitsF(ModelParagraph.ParagraphProperties.Margin.Right) : 0; }
                                   set { ModelParagraph.ParagraphProperties.Margin.Right = NativeWorkbook.UnitsToModelUnitsF(value); } 
        }
        public float SpacingBefore { get { return ConvertModelPointsToPoints(ModelParagraph.GetSpacingBeforePoints()); } 
                                    // The type is switched to Points before the value is written,
                                    // because the stored number is read as hundredths of a point.
                                    set { var paragraph = ModelParagraph; paragraph.DocumentModel.BeginUpdate(); paragraph.ParagraphProperties.Spacings.SpaceBefore.Type = DrawingTextSpacingValueType.Points; paragraph.ParagraphProperties.Spacings.SpaceBefore.Value = ConvertPointsToModelPoints(value); paragraph.DocumentModel.EndUpdate(); } 
        }
        public float SpacingAfter { get { return ConvertModelPointsToPoints(ModelParagraph.GetSpacingAfterPoints()); } 
                                    set { var paragraph = ModelParagraph; paragraph.DocumentModel.BeginUpdate(); paragraph.ParagraphProperties.Spacings.SpaceAfter.Type = DrawingTextSpacingValueType.Points; paragraph.ParagraphProperties.Spacings.SpaceAfter.Value = ConvertPointsToModelPoints(value); paragraph.DocumentModel.EndUpdate(); }
        }
        public float LineSpacing { get { return ConvertModelPointsToPoints(ModelParagraph.GetLineSpacingPoints()); }
                                    set { var paragraph = ModelParagraph; paragraph.DocumentModel.BeginUpdate(); paragraph.ParagraphProperties.Spacings.Line.Type = DrawingTextSpacingValueType.Points; paragraph.ParagraphProperties.Spacings.Line.Value = ConvertPointsToModelPoints(value); paragraph.DocumentModel.EndUpdate(); }
        }
        public ShapeTextReadingOrderType ReadingOrder { get { return ShapeTextReadingOrderType.LeftToRight; } set { } }

        /// <summary>
        /// Scales points to hundredths and rounds half up: 2.006 gives 200.6, whose fraction 0.6 is
        /// not below 0.5, so the result is 201. Negative values have a negative fraction, take the
        /// first branch and truncate toward zero, so -1.237 gives -123.
        /// </summary>
        private int ConvertPointsToModelPoints(float value)
        {
            float integerPart = value * 100;
            if (integerPart - (int)integerPart < 0.5)
                return (int)integerPart;
            else
                return (int)integerPart + 1;
        }
        /// <summary>
        /// Inverse scaling of the converter above: a stored 1235 reads back as 12.35 points.
        /// </summary>
        private float ConvertModelPointsToPoints(int value)
        {
            return (float)(value / 100F);
        }
        #endregion
    }
}
