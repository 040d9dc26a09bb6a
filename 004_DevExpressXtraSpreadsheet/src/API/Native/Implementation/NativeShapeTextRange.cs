/*
 * Represents a span of a shape's text given by inclusive character offsets Start and End, where
 * the end of every paragraph except the last counts as one character. CollectInfoFromRuns walks
 * paragraphs and runs with a running offset and calls back for each run overlapping the span and
 * each paragraph end inside it; the Text getter and the IsMixed checks are built on that walk. The
 * Text setter splits runs at the span edges, removes the covered runs and paragraphs, then writes
 * the new text line by line, inserting a paragraph per line break and reattaching the runs that
 * followed the span. Font, Fill, Outline and ParagraphFormat check that the shape text is still
 * valid before returning a format object.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using DevExpress.Office.Drawing;
using DevExpress.Spreadsheet;
using DevExpress.XtraSpreadsheet.Layout;
using DevExpress.XtraSpreadsheet.Localization;
using DevExpress.XtraSpreadsheet.Model;

namespace DevExpress.XtraSpreadsheet.API.Native.Implementation {
    internal class NativeShapeTextRange : ShapeTextRange, ShapeFormatBase, ShapeTextFont, ShapeFill, ShapeOutlineFill, ShapeOutline
    {
        #region ctor

        public NativeShapeTextRange(NativeShapeText nativeShapeText, int start, int end)
        {
            this.Start = start;
            this.End = end;
            this.NativeShapeText = nativeShapeText;
        }
		#endregion

		#region Properties

        /// <summary>
        /// Inclusive last offset of the span, counted with paragraph ends as one character each.
        /// </summary>
        private int End { get; }

        /// <summary>
        /// Both ends are inclusive, so Start 2 and End 5 give 4 characters.
        /// </summary>
        public int Count => End - Start + 1;

        /// <summary>
        /// Document model owning the shape text; the Text setter batches its edits through it.
        /// </summary>
        private DocumentModel DocumentModel => NativeShapeText.ModelShapeText.DocumentModel;
		#endregion
        public NativeShapeText NativeShapeText { get; }

        /// <summary>
        /// For paragraphs "ab" and "cd" the offsets are a0 b1, end mark 2, c3 d4; with Start 1 and
        /// End 3 the walk reports run "ab" at position 0, the end of the first paragraph at 2, then
        /// run "cd" at 3.
        /// </summary>
        void CollectInfoFromRuns(Action<IDrawingTextRun, int> fromRunAction, Action<DrawingTextParagraph> fromParagraphAction) {
            CheckValid();
            DrawingTextParagraphCollection modelParagraphes = NativeShapeText.ModelShapeText.Paragraphs;

            int curPosition = 0;
            for (int i = 0; i < modelParagraphes.Count; i++) {
                foreach(IDrawingTextRun run in modelParagraphes[i].Runs) {
                    // A run starting at End is still reported; the walk stops only once the offset
                    // has passed End.
                    if (curPosition > End)
                        break;
                    // A run overlaps the span when its last offset reaches Start, so runs ending
                    // before Start are skipped while still advancing the offset.
                    if (curPosition + run.Text.Length > Start)
                        fromRunAction(run, curPosition);
                    curPosition += run.Text.Length;
                }

                if (curPosition > End)
                    break;
                //add an end mark of paragraph
                if (i != modelParagraphes.Count - 1) {
                    // The last paragraph has no end mark, so a trailing paragraph end is never
                    // reported or counted.
                    if (Start <= curPosition && curPosition <= End)
                        fromParagraphAction(modelParagraphes[i]);
                    curPosition++;
                }
            }
        }

        #region API

        /// <summary>
        /// Throws InvalidOperationException with a localized message once the shape text reports
        /// itself invalid.
        /// </summary>
        public void CheckValid()
        {
            if (!NativeShapeText.IsValid)
                throw new InvalidOperationException(XtraSpreadsheetLocalizer.GetString(XtraSpreadsheetStringId.Msg_ErrorUseDeletedObject));
        }

        /// <summary>
        /// Fill and Outline hand back this range itself, seen through the matching interface.
        /// </summary>
        public ShapeFill Fill
        {
            get
            {
                CheckValid();
                return this;
            }
        }
        public ShapeOutline Outline
        {
            get
            {
                CheckValid();
                return this;
            }
        }
        public string Text
        {
            get
            {
                StringBuilder result = new StringBuilder();
                CollectInfoFromRuns((run, position) => {
                    // Clips each run to the span: a run "hello" at position 3 with Start 5 and End
                    // 6 gives start 2 and end 3, appending "ll".
                    int start = Math.Max(0, Start - position);
                    int end = Math.Min(run.Text.Length - 1, End - position);
                    result.Append(run.Text.Substring(start, end - start + 1));
                }, (paragraph) => {
                    // Paragraph ends inside the span become '\n' in the returned text.
                    result.Append('\n');
                });
               
                return result.ToString();
            }
            set
            {
                CheckValid();
                // All edits below form one update batch; the finally block ends it on every exit,
                // including the early returns.
                DocumentModel.BeginUpdate();
                try
                {

                    DrawingTextParagraphCollection modelParagraphes = NativeShapeText.ModelShapeText.Paragraphs;

                    int curPosition = 0;
                    // Each entry holds a paragraph index and the indexes of its runs that lie in
                    // the span, in document order.
                    List<Tuple<int, List<int>>> paragraphsRuns = new List<Tuple<int, List<int>>>();
                    for (int i = 0; i < modelParagraphes.Count; i++)
                    {
                        for (int j = 0; j < modelParagraphes[i].Runs.Count; j++)
                        {

                            if (curPosition > End)
                                break;
                            // The run containing Start is split at offset Start - curPosition, and
                            // the run containing End is split just after End, so the span ends on
                            // run boundaries.
                            if (curPosition <= Start && Start < curPosition + modelParagraphes[i].Runs[j].Text.Length) {
                                modelParagraphes[i].SplitRun(j, Start - curPosition);
                            }

                            if (curPosition <= End && End < curPosition + modelParagraphes[i].Runs[j].Text.Length)
                            {
                                modelParagraphes[i].SplitRun(j, End - curPosition + 1);
                            }

                            // Runs starting at or after Start are recorded; a new entry is opened
                            // whenever the paragraph index changes.
                            if (Start <= curPosition) {
                                if (paragraphsRuns.Count == 0 || paragraphsRuns[paragraphsRuns.Count - 1].Item1 != i)
                                    paragraphsRuns.Add(new Tuple<int, List<int>>(i, new List<int>()));
                                paragraphsRuns[paragraphsRuns.Count - 1].Item2.Add(j);
                            }

                            curPosition += modelParagraphes[i].Runs[j].Text.Length;

                        }

                        if (curPosition > End)
                            break;
                        //add an end mark of paragraph
                        if (i != modelParagraphes.Count - 1) {
                            // A paragraph end inside the span registers its paragraph even when
                            // none of its runs were recorded, giving an entry with an empty run
                            // list.
                            if (Start <= curPosition) {
                                if (paragraphsRuns.Count == 0 || paragraphsRuns[paragraphsRuns.Count - 1].Item1 != i)
                                    paragraphsRuns.Add(new Tuple<int, List<int>>(i, new List<int>()));
                            }
                            curPosition++;
                        }
                    }

                    // When nothing lies in the span the text is left unchanged.
                    if (paragraphsRuns.Count == 0)
                        return;

                    // Removal runs backwards so earlier indexes stay valid; the first recorded run
                    // is kept as the anchor for the new text and its formatting, and emptied
                    // paragraphs other than the first are removed.
                    for (int i = paragraphsRuns.Count - 1; i >= 0; i--)
                    {
                        for (int j = paragraphsRuns[i].Item2.Count - 1; j >= 0; j--)
                        {
                            if (i != 0 || j != 0)
                                modelParagraphes[paragraphsRuns[i].Item1].Runs.RemoveAt(paragraphsRuns[i].Item2[j]);
                        }
                        if (modelParagraphes[paragraphsRuns[i].Item1].Runs.Count == 0 && i != 0)
                            NativeShapeText.ModelShapeText.Paragraphs.RemoveAt(paragraphsRuns[i].Item1);
                    }
                    // Each of CRLF, CR and LF counts as one line break; an empty value yields a
                    // single empty line.
                    string[] strings = value.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

                    // Insertion starts at the anchor run, or at the end of the first paragraph
                    // when it had no recorded runs, in which case there is no anchor.
                    int paragraphIndex = paragraphsRuns[0].Item1;
                    int runIndex = paragraphsRuns[0].Item2.Count == 0 ? modelParagraphes[paragraphIndex].Runs.Count : paragraphsRuns[0].Item2[0];
                    DrawingTextRun firstRun = paragraphsRuns[0].Item2.Count == 0 ? null : modelParagraphes[paragraphsRuns[0].Item1].Runs[paragraphsRuns[0].Item2[0]] as DrawingTextRun;
                    // Runs after the range in its paragraph are taken out here and put back after
                    // the last line of the new text.
                    List<IDrawingTextRun> runsAfter = new List<IDrawingTextRun>();
                    while (firstRun != null && modelParagraphes[paragraphIndex].Runs.Count > runIndex + 1)
                    {
                        runsAfter.Add(modelParagraphes[paragraphIndex].Runs[runIndex + 1]);
                        modelParagraphes[paragraphIndex].Runs.RemoveAt(runIndex + 1);
                    }

                    // Every line but the last ends by inserting a new paragraph after the current
                    // one, copying its properties, and moving the insertion point to run 0 there.
                    for (int i = 0; i < strings.Length; i++)
                    {

                        string s = strings[i];
                        if (s == string.Empty)
                        {
                            // An empty first line clears the anchor's text.
                            if (i == 0 && firstRun != null)
                                firstRun.Text = s;
                            // When a run exists at the insertion point, the runs after it move
                            // into the new paragraph and are removed from the current one.
                            if (runIndex < modelParagraphes[paragraphIndex].Runs.Count && i != strings.Length - 1)
                            {
                                DrawingTextParagraph newParagraph = new DrawingTextParagraph(DocumentModel);
                                newParagraph.ParagraphProperties.CopyFrom(modelParagraphes[paragraphIndex].ParagraphProperties);
                                newParagraph.ApplyParagraphProperties = modelParagraphes[paragraphIndex].ApplyParagraphProperties;

                                for (int k = runIndex + 1; k < modelParagraphes[paragraphIndex].Runs.Count; k++)
                                {
                                    newParagraph.Runs.Add(modelParagraphes[paragraphIndex].Runs[k]);
                                }
                                for (int j = modelParagraphes[paragraphIndex].Runs.Count - 1; j > runIndex; j--)
                                {
                                    modelParagraphes[paragraphIndex].Runs.RemoveAt(j);
                                }
                                modelParagraphes.Insert(paragraphIndex + 1, newParagraph);

                                paragraphIndex++;
                                runIndex = 0;
                            }
                            else
                            {
                                // Otherwise ApplyEndRunProperties is set exactly when the
                                // paragraph has no runs.
                                modelParagraphes[paragraphIndex].ApplyEndRunProperties = modelParagraphes[paragraphIndex].Runs.Count == 0;

                                if (i != strings.Length - 1)
                                {
                                    DrawingTextParagraph newParagraph = new DrawingTextParagraph(DocumentModel);
                                    newParagraph.ParagraphProperties.CopyFrom(modelParagraphes[paragraphIndex].ParagraphProperties);
                                    newParagraph.ApplyParagraphProperties = modelParagraphes[paragraphIndex].ApplyParagraphProperties;
                                    modelParagraphes.Insert(paragraphIndex + 1, newParagraph);

                                    paragraphIndex++;
                                    runIndex = 0;
                                }
                            }
                        }
                        else
                        {
                            DrawingTextRun run;
                            // At the end of a paragraph a new run is appended, copying the
                            // anchor's formatting when there is one; otherwise the existing run at
                            // the insertion point, the anchor on the first line, is reused.
                            if (runIndex == modelParagraphes[paragraphIndex].Runs.Count)
                            {
                                run = new DrawingTextRun(DocumentModel, s);
                                if (firstRun != null)
                                    run.CopyFrom(firstRun);
                                modelParagraphes[paragraphIndex].Runs.Add(run);
                            }
                            else
                            {
                                run = modelParagraphes[paragraphIndex].Runs[runIndex] as DrawingTextRun;
                            }

                            if (run == null)
                                return;
                            run.Text = s;

                            if (i != strings.Length - 1)
                            {
                                DrawingTextParagraph newParagraph = new DrawingTextParagraph(DocumentModel);
                                newParagraph.ParagraphProperties.CopyFrom(modelParagraphes[paragraphIndex].ParagraphProperties);
                                newParagraph.ApplyParagraphProperties = modelParagraphes[paragraphIndex].ApplyParagraphProperties;
                                modelParagraphes.Insert(paragraphIndex + 1, newParagraph);

                                paragraphIndex++;
                                runIndex = 0;
                            }

                        }
                    }
                    // The saved trailing runs follow the last written line: for "X\nY" the anchor
                    // gets X, a new paragraph gets Y, then those runs come after Y.
                    foreach (IDrawingTextRun run in runsAfter)
                        modelParagraphes[paragraphIndex].Runs.Add(run);
                }
                finally
                {
                    DocumentModel.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Inclusive first offset of the span, counted with paragraph ends as one character each.
        /// </summary>
        public int Start { get; }

        public ShapeTextFont Font
        {
            get
            {
                CheckValid();
                return this;
            }
        }
        public bool IsMixedFont {
            get {
                bool result = false;
                DrawingTextCharacterProperties etalon = null;
                // The first run's properties, or the first applied end-of-paragraph properties,
                // become the reference; any later mismatch under IsSameFont makes the result true,
                // so one run or an empty span gives false.
                CollectInfoFromRuns((run, position) => {
                    if (etalon == null)
                        etalon = run.RunProperties;
                    else
                        result = result || !IsSameFont(etalon, run.RunProperties);
                }, (paragraph) => {
                    if (paragraph.ApplyEndRunProperties) {
                        if (etalon == null)
                            etalon = paragraph.EndRunProperties;
                        else
                            result = result || !IsSameFont(etalon, paragraph.EndRunProperties);
                    }
                });
                return result;
            }
        }

        public ShapeTextParagraphFormat ParagraphFormat
        {
            get
            {
                CheckValid();
                return new NativeShapeTextParagraphFormat(this);
            }
        }
        public bool IsMixedFill{ get { return true; } }
        public bool IsMixedOutline{ get { return true; } }
        public bool IsMixedFormat {
            get {
                bool result = false;
                DrawingTextCharacterProperties etalon = null;
                // Same walk as IsMixedFont, but compares with IsSameFormat, so only fill and
                // outline differences count.
                CollectInfoFromRuns((run, position) => {
                    if (etalon == null)
                        etalon = run.RunProperties;
                    else
                        result = result || !IsSameFormat(etalon, run.RunProperties);
                }, (paragraph) => {
                    if (paragraph.ApplyEndRunProperties) {
                        if (etalon == null)
                            etalon = paragraph.EndRunProperties;
                        else
                            result = result || !IsSameFormat(etalon, paragraph.EndRunProperties);
                    }
                });
                return result;
            }
        }
        public bool IsMixedParagraph{ get { return true; } }
        public void Delete()
        {
        }
        public ShapeTextRange AddAfter(string text)
        {
            return null;
        }
        public ShapeTextRange AddBefore(string text)
        {
            return null;
        }
        public ShapeTextRange[] GetRuns()
        {
            return null;
        }
        public ShapeTextRange[] GetParagraphs()
        {
            return null;
        }
        # region  ShapeTextFont
        /// <summary>
        /// Font returns this object, so callers reading these explicit members get the fixed values
        /// shown, and assignments have no effect.
        /// </summary>
        bool ShapeTextFont.Auto { get { return false; } }
        string ShapeTextFont.Name { get { return null; } set { } }
        double ShapeTextFont.Size { get { return 0; } set { } }
        bool ShapeTextFont.Bold { get { return false; } set { } }
        bool ShapeTextFont.Italic { get { return false; } set { } }
        ScriptType ShapeTextFont.Script { get { return ScriptType.None; } set { } }
        ShapeTextUnderlineType ShapeTextFont.UnderlineType { get { return ShapeTextUnderlineType.None; } set { } }
        ShapeTextStrikeType ShapeTextFont.StrikeType { get { return ShapeTextStrikeType.None; } set { } }
        ShapeTextCapsType ShapeTextFont.CapsType { get { return ShapeTextCapsType.None; } set { } }
        Color ShapeTextFont.Color { get { return Color.Black; } set { } }
        void ShapeTextFont.SetAuto() { }
        #endregion
        # region  ShapeOutlineFill
       ShapeFillType ShapeOutlineFill.FillType { get { return ShapeFillType.None; } }
       ShapeSolidFill ShapeOutlineFill.SolidFill { get { return null; } }
       ShapeGradientFill ShapeOutlineFill.GradientFill { get { return null; } }
       void ShapeOutlineFill.SetAutoFill() { }
       void ShapeOutlineFill.SetNoFill() { }
       void ShapeOutlineFill.SetSolidFill(Color color) { }
       void ShapeOutlineFill.SetGradientFill(ShapeGradientType gradientType, IList<GradientStopInfo> gradientStops) { }
       void ShapeOutlineFill.SetGradientFill(ShapeGradientType gradientType, Color firstColor, Color lastColor) { }
        #endregion
        # region  ShapeFill
        ShapePatternFill ShapeFill.PatternFill { get { return null; } }
       ShapePictureFill ShapeFill.PictureFill { get { return null; } }
       void ShapeFill.SetPatternFill(Color foregroundColor, Color backgroundColor, ShapeFillPatternType patternType) { }
       void ShapeFill.SetPictureFill(Image image) { }
       void ShapeFill.SetPictureFill(string filename) { }
       void ShapeFill.SetPictureFill(SpreadsheetImageSource imageSource) { }
        #endregion
        # region  ShapeOutline
        double ShapeOutline.Width { get { return 0; } set { } }
       ShapeLineCompoundType ShapeOutline.CompoundType { get { return ShapeLineCompoundType.Single; } set { } }
       ShapeLineDashing ShapeOutline.Dashing { get { return ShapeLineDashing.Dash; } set { } }
       ShapeLineEndCapStyle ShapeOutline.CapType { get { return ShapeLineEndCapStyle.Square; } set { } }
       ShapeLineJoinStyle ShapeOutline.JoinType { get { return ShapeLineJoinStyle.Bevel; } set { } }
       double ShapeOutline.MiterLimit { get { return 0; } set { } }
        #endregion

        #endregion

		#region Parameters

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
        #endregion
        /// <summary>
        /// Matches when Latin and Fill are equal and, for size, bold, italic, baseline, underline,
        /// strikethrough and caps, both sides leave the value unset or both set it to the same
        /// value; one set and one unset counts as different.
        /// </summary>
        private bool IsSameFont(DrawingTextCharacterProperties a, DrawingTextCharacterProperties b) {
            if (object.Equals(a.Latin, b.Latin) &&
                object.Equals(a.Fill, b.Fill))
                if (!a.Options.HasFontSize && !b.Options.HasFontSize || a.Options.HasFontSize && b.Options.HasFontSize && a.FontSize == b.FontSize)
                    if (!a.Options.HasBold && !b.Options.HasBold || a.Options.HasBold && b.Options.HasBold && a.Bold == b.Bold)
                        if (!a.Options.HasItalic && !b.Options.HasItalic || a.Options.HasItalic && b.Options.HasItalic && a.Italic == b.Italic)
                            if (!a.Options.HasBaseline && !b.Options.HasBaseline || a.Options.HasBaseline && b.Options.HasBaseline && a.Baseline == b.Baseline)
                                if (!a.Options.HasUnderline && !b.Options.HasUnderline || a.Options.HasUnderline && b.Options.HasUnderline && a.Underline == b.Underline)
                                    if (!a.Options.HasStrikethrough && !b.Options.HasStrikethrough || a.Options.HasStrikethrough && b.Options.HasStrikethrough && a.Strikethrough == b.Strikethrough)
                                        if (!a.Options.HasCaps && !b.Options.HasCaps || a.Options.HasCaps && b.Options.HasCaps && a.Caps == b.Caps)
                                            return true;
            return false;
        }

        /// <summary>
        /// Only fill and outline are compared, both through object.Equals.
        /// </summary>
        private bool IsSameFormat(DrawingTextCharacterProperties a, DrawingTextCharacterProperties b) {
            return object.Equals(a.Fill, b.Fill) &&
                object.Equals(a.Outline, b.Outline);
        }
    }
}
