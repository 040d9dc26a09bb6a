/*
 * Builds the tiled layout for a requested worksheet area and fills each tile with cell formats,
 * values, text ranges, merged cells, drawing boxes and comment boxes. Calculate first checks
 * whether any tile in the requested range still needs work. It then widens the cell range so that
 * merged cells, drawing objects, comments and overflowing text reaching into the area are covered,
 * and calculates every tile in the widened range. Cross-tile objects are placed next, and each row
 * is walked to lay out text, letting long text spill into empty neighbouring cells. The object
 * lists collected during widening are kept in fields and read by the later steps, so the step
 * order in Calculate must be kept. Tiles leave their Calculating states only in
 * FinalizeCalculation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DevExpress.Export.Xl;
using DevExpress.Office.Drawing;
using DevExpress.Office.Utils;
using DevExpress.XtraSpreadsheet.Layout;
using DevExpress.XtraSpreadsheet.Model;
using DevExpress.XtraSpreadsheet.Utils;
namespace DevExpress.XtraSpreadsheet.TileLayout {
	#region TileLayoutCalculator<TLayout>
	/// <summary>
	/// Abstract base for tile layout calculators; a subclass supplies drawing boxes through
	/// CreateDrawingBox, can hook long-text expansion and the rightmost usable column, and starts a
	/// pass by calling Calculate. The loops treat a tile as 32 column slots wide and 128 row slots
	/// tall.
	/// </summary>
	public abstract class TileLayoutCalculator<TLayout> where TLayout : TileLayout {
		readonly TLayout layout;
		readonly ILayoutCalculatorBehaviour behaviour;
		readonly LayoutCellFormatBuilder formatBuilder;
		readonly GridCalculator gridCalculator;
		/// <summary>
		/// Rebuilt at the start of each Calculate call and widened by ExpandLayoutRange; every
		/// later step reads its tile and cell bounds.
		/// </summary>
		LayoutRange layoutRange;
		/// <summary>
		/// Filled by ExpandObjects during ExpandLayoutRange and read by ApplyDrawingObjects, so
		/// that step must run first.
		/// </summary>
		IEnumerable<IDrawingObject> drawingObjects;
		/// <summary>
		/// Merged ranges that intersect the required range, collected during expansion and consumed
		/// by ApplyMergedCells.
		/// </summary>
		IEnumerable<CellRange> mergedCells;
		/// <summary>
		/// Comments whose shape or reference cell touches the required range; read by both
		/// ApplyComments overloads, including the one that sets indicators on merged top-left
		/// cells.
		/// </summary>
		IEnumerable<Comment> comments;
		protected TileLayoutCalculator(TLayout layout, ILayoutCalculatorBehaviour behaviour) {
			this.layout = layout;
			this.behaviour = behaviour;
			// Hands the behaviour to the layout's text-bounds calculator before any tile is built,
			// since every text bounds and string format below is created through that calculator.
			this.layout.TextBoundsCalculator.UpdateBehaviour(behaviour);
			this.formatBuilder = new LayoutCellFormatBuilder(DocumentModel, layout);
			// Grid calculator bound to this sheet; ExpandLayoutRange uses it to compute grid rows
			// and columns for a widened area, and GetLastLongTextPosition uses it for tile columns
			// that have no grid yet.
			this.gridCalculator = new GridCalculator(Sheet, 1.0f, behaviour);
		}
		protected TLayout Layout { get { return layout; } }
		protected ILayoutCalculatorBehaviour Behaviour { get { return behaviour; } }
		protected LayoutRange LayoutRange { get { return layoutRange; } private set { layoutRange = value; } }
		protected LayoutCellFormatBuilder FormatBuilder {
			get { return formatBuilder; }
		}
		protected GridCalculator GridCalculator { get { return gridCalculator; } }
		protected Worksheet Sheet { get { return layout.Worksheet; } }
		/// <summary>
		/// The document model is reached through the worksheet's workbook, so both properties
		/// follow whatever worksheet the layout currently holds.
		/// </summary>
		protected DocumentModel DocumentModel { get { return Sheet.Workbook; } }
		#region Main algorithm
		/// <summary>
		/// Main entry point: maps the requested position to tile indices, skips work when all those
		/// tiles are already complete, and otherwise runs the full pipeline and records a new tile
		/// generation for the range.
		/// </summary>
		protected void Calculate(ISheetPosition range) {
			this.LayoutRange = new LayoutRange(this.Layout, range);
			if (!ShouldCalculate()) {
				// Nothing needs recalculating, so only the tile generation for this range is
				// renewed and the existing tiles are kept untouched.
				this.Layout.Tiles.RenewGeneration(this.LayoutRange);
				return;
			}
			// Must run before the apply steps because it fills the merged-cell, drawing and
			// comment lists and may widen the total range that CalculateTiles iterates.
			ExpandLayoutRange();
			// Tiles are created or kept before any cross-tile object is placed, because the later
			// steps add ranges and boxes only to tiles in the CalculatingFully state.
			CalculateTiles();
			ApplyDrawingObjects();
			ApplyComments();
			// Merged cells are applied before PrepareCells so their cells already carry
			// IsMergedCell, which makes PrepareCellText skip them and makes long-text spreading
			// stop at them.
			ApplyMergedCells();
			PrepareCells();
			// Turns the Calculating states into final states and clears format keys, so it has to
			// follow every step that reads those states or keys.
			FinalizeCalculation();
			layout.Tiles.CreateGeneration(layoutRange);
		}
		/// <summary>
		/// Returns true at the first tile in the required tile rectangle that is missing or not
		/// Fully; for example, a 2x2 block with one Partially tile triggers a full recalculation.
		/// </summary>
		private bool ShouldCalculate() {
			for (int rowTileIndex = LayoutRange.TopTileIndex; rowTileIndex <= LayoutRange.BottomTileIndex; rowTileIndex++)
				for (int columnTileIndex = LayoutRange.LeftTileIndex; columnTileIndex <= LayoutRange.RightTileIndex; columnTileIndex++) {
					LayoutTile tile = Layout.Tiles[rowTileIndex, columnTileIndex];
					if (tile == null || tile.State != LayoutTileState.Fully)
						return true;
				}
			return false;
		}
		/// <summary>
		/// Computes the required and total ranges, then widens the grid bounds to cover overlapping
		/// objects and overflowing text, and recalculates the grid when any bound moved outward.
		/// Returns whether the grid was recalculated. Example: required columns 10..40 with a
		/// merged range over 8..12 gives gridLeft 8, so the grid is recomputed for columns 8..40.
		/// </summary>
		private bool ExpandLayoutRange() {
			layoutRange.CalculateRanges(this.layout, Sheet);
			CellRange requiredRange = layoutRange.RequiredRange;
			int gridLeft = requiredRange.LeftColumnIndex;
			int gridTop = requiredRange.TopRowIndex;
			int gridRight = requiredRange.RightColumnIndex;
			int gridBottom = requiredRange.BottomRowIndex;
			// Each object pass can only lower gridLeft and gridTop or raise gridRight and
			// gridBottom, so the bounds grow monotonically from the required range.
			ExpandObjects(requiredRange, ref gridLeft, ref gridTop, ref gridRight, ref gridBottom);
			CellRange totalRange = layoutRange.TotalRange;
			int totalLeft = totalRange.LeftColumnIndex;
			int totalRight = totalRange.RightColumnIndex;
			// Text overflow only widens columns, so only the left and right grid bounds and the
			// total column bounds are passed on.
			ExpandComplexBoxes(layoutRange, ref gridLeft, ref gridRight, ref totalLeft, ref totalRight);
			if (gridLeft < requiredRange.LeftColumnIndex || gridTop < requiredRange.TopRowIndex || gridRight > requiredRange.RightColumnIndex || gridBottom > requiredRange.BottomRowIndex) {
				gridCalculator.Calculate(this.layout, gridLeft, gridTop, gridRight, gridBottom);
				// The total range is only widened horizontally because ExpandComplexBoxes is the
				// only pass that changes totalLeft and totalRight.
				if (totalLeft < totalRange.LeftColumnIndex || totalRight > totalRange.RightColumnIndex)
					layoutRange.ExpandTotalRange(this.layout, totalLeft, totalRight);
				return true;
			} else
				return false;
		}
		/// <summary>
		/// Collects the three object kinds in a fixed order, each pass widening the same grid
		/// bounds and storing its list in a field for the apply steps.
		/// </summary>
		private void ExpandObjects(CellRange requiredRange, ref int gridLeft, ref int gridTop, ref int gridRight, ref int gridBottom) {
			mergedCells = ExpandMergedCells(requiredRange, ref gridLeft, ref gridTop, ref gridRight, ref gridBottom);
			drawingObjects = ExpandDrawingObjects(requiredRange, ref gridLeft, ref gridTop, ref gridRight, ref gridBottom);
			comments = ExpandComments(requiredRange, ref gridLeft, ref gridTop, ref gridRight, ref gridBottom);
		}
		IEnumerable<CellRange> ExpandMergedCells(CellRange range, ref int gridLeft, ref int gridTop, ref int gridRight, ref int gridBottom) {
			// Every merged range intersecting the required range widens the grid to cover its full
			// extent, so a merged block cut by the area edge is laid out whole.
			List<CellRange> result = Sheet.MergedCells.GetMergedCellRangesIntersectsRange(range);
			foreach (CellRange merged in result)
				ExpandGrid(merged.LeftColumnIndex, merged.TopRowIndex, merged.RightColumnIndex, merged.BottomRowIndex, ref gridLeft, ref gridTop, ref gridRight, ref gridBottom);
			return result;
		}
		/// <summary>
		/// Keeps each drawing whose anchor rectangle overlaps the range on both axes and widens the
		/// grid to its full anchor; the result follows the z-order collection's order. Example:
		/// anchor columns 2..5 against range columns 6..20 is skipped because 5 &lt; 6.
		/// </summary>
		IEnumerable<IDrawingObject> ExpandDrawingObjects(CellRange range, ref int gridLeft, ref int gridTop, ref int gridRight, ref int gridBottom) {
			List<IDrawingObject> result = new List<IDrawingObject>();
			foreach (IDrawingObject drawing in Sheet.DrawingObjectsByZOrderCollections) {
				AnchorPoint from = drawing.From;
				AnchorPoint to = drawing.To;
				if (to.Col < range.LeftColumnIndex || from.Col > range.RightColumnIndex)
					continue;
				if (to.Row < range.TopRowIndex || from.Row > range.BottomRowIndex)
					continue;
				ExpandGrid(from.Col, from.Row, to.Col, to.Row, ref gridLeft, ref gridTop, ref gridRight, ref gridBottom);
				result.Add(drawing);
			}
			return result;
		}
		/// <summary>
		/// Keeps a comment when its shape anchor or its reference cell can reach the range, and
		/// widens the grid to cover both the shape and the reference cell whenever either sticks
		/// out.
		/// </summary>
		IEnumerable<Comment> ExpandComments(CellRange range, ref int gridLeft, ref int gridTop, ref int gridRight, ref int gridBottom) {
			List<Comment> result = new List<Comment>();
			int rangeLeft = range.LeftColumnIndex;
			int rangeRight = range.RightColumnIndex;
			int rangeTop = range.TopRowIndex;
			int rangeBottom = range.BottomRowIndex;
			foreach (Comment comment in Sheet.Comments) {
				VmlAnchorData anchor = comment.Shape.ClientData.Anchor;
				AnchorPoint from = anchor.From;
				AnchorPoint to = anchor.To;
				CellPosition reference = comment.Reference;
				int referenceColumn = reference.Column;
				int referenceRow = reference.Row;
				// A comment is dropped on a side only when both its shape and its reference cell
				// lie entirely beyond that side of the range.
				if (to.Col < rangeLeft && referenceColumn < rangeLeft) continue;
				if (from.Col > rangeRight && referenceColumn > rangeRight) continue;
				if (to.Row < rangeTop && referenceRow < rangeTop) continue;
				if (from.Row > rangeBottom && referenceRow > rangeBottom) continue;
				// Example: reference column 5, shape columns 6..9, range columns 7..20; the
				// comment is kept because 9 is not below 7, and since 6 < 7 the grid widens to
				// columns 5..9. Comments fully inside the range are added without widening.
				if (from.Col < rangeLeft || referenceColumn < rangeLeft || to.Col > rangeRight || referenceColumn > rangeRight || from.Row < rangeTop || referenceRow < rangeTop || to.Row > rangeBottom || referenceRow > rangeBottom)
					ExpandGrid(Math.Min(from.Col, referenceColumn), Math.Min(from.Row, referenceRow), Math.Max(to.Col, referenceColumn), Math.Max(to.Row, referenceRow), ref gridLeft, ref gridTop, ref gridRight, ref gridBottom);
				result.Add(comment);
			}
			return result;
		}
		/// <summary>
		/// Looks, row by row over the visible existing rows of the required range, for text outside
		/// the required tile columns that can spill across their edges, and widens both grid and
		/// total column bounds to reach the farthest such cell. Merged cells beside the edge limit
		/// the search on each side.
		/// </summary>
		private void ExpandComplexBoxes(LayoutRange layoutRange, ref int gridLeft, ref int gridRight, ref int totalLeft, ref int totalRight) {
			int firstColumnIndex = layout.GridColumns[layoutRange.LeftTileIndex].FirstModelIndex;
			int lastColumnIndex = layout.GridColumns[layoutRange.RightTileIndex].LastModelIndex;
			int leftColumnIndex = firstColumnIndex;
			int rightColumnIndex = lastColumnIndex;
			foreach (Row row in Sheet.Rows.GetExistingVisibleRows(layoutRange.RequiredRange.TopRowIndex, layoutRange.RequiredRange.BottomRowIndex, false)) {
				// GetRightMergedCellColumnIndex gives the rightmost edge of merged ranges touching
				// columns 0..firstColumnIndex in this row, or -1 when none, so the scan starts
				// just past that merged block or at column 0.
				int leftCellIndex = GetRightMergedCellColumnIndex(row.Index, firstColumnIndex) + 1;
				IEnumerable<ICell> enumerable = row.Cells.GetExistingNonEmptyVisibleCells(leftCellIndex, firstColumnIndex, true);
				leftColumnIndex = Math.Min(leftColumnIndex, GetLastLongTextCellIndex(XlHorizontalAlignment.Left, enumerable, firstColumnIndex));
				// GetLeftMergedCellColumnIndex gives the leftmost edge of merged ranges from
				// lastColumnIndex to the sheet end, or one past the last column when none, so
				// subtracting one stops the scan before that merged block or at the last column.
				int rightCellIndex = GetLeftMergedCellColumnIndex(row.Index, lastColumnIndex) - 1;
				enumerable = row.Cells.GetExistingNonEmptyVisibleCells(lastColumnIndex, rightCellIndex, false);
				rightColumnIndex = Math.Max(rightColumnIndex, GetLastLongTextCellIndex(XlHorizontalAlignment.Right, enumerable, lastColumnIndex));
			}
			// ExpandGrid is reused with column values passed for both axes: the top and bottom
			// slots are bound to totalLeft and totalRight, so the same left and right column
			// indices widen the grid bounds and the total bounds together.
			ExpandGrid(leftColumnIndex, leftColumnIndex, rightColumnIndex, rightColumnIndex, ref gridLeft, ref totalLeft, ref gridRight, ref totalRight);
		}
		/// <summary>
		/// Widens the four bounds to include the given rectangle; it never shrinks them, so calls
		/// can be chained in any order.
		/// </summary>
		protected void ExpandGrid(int left, int top, int right, int bottom, ref int gridLeft, ref int gridTop, ref int gridRight, ref int gridBottom) {
			if (gridLeft > left)
				gridLeft = left;
			if (gridTop > top)
				gridTop = top;
			if (gridRight < right)
				gridRight = right;
			if (gridBottom < bottom)
				gridBottom = bottom;
		}
		/// <summary>
		/// Returns the farthest column, starting from firstColumnIndex, whose text can cross the
		/// edge: minimum for Left scans and maximum for Right scans. Rotated text from any
		/// enumerated cell counts, while plain text counts only for the first enumerated cell.
		/// Example: edge 20, first cell at 18 with left-aligned text, next at 12 with 45-degree
		/// text, gives 12.
		/// </summary>
		int GetLastLongTextCellIndex(XlHorizontalAlignment direction, IEnumerable<ICell> enumerable, int firstColumnIndex) {
			int result = firstColumnIndex;
			bool firstCell = false;
			foreach (ICell cell in enumerable) {
				if (CellRotatedTextCanOvercomeBounds(cell, direction) || (!firstCell && CellTextCanOvercomeBounds(cell, direction)))
					result = direction == XlHorizontalAlignment.Right ? Math.Max(result, cell.ColumnIndex) : Math.Min(result, cell.ColumnIndex);
				firstCell = true;
			}
			return result;
		}
		/// <summary>
		/// Scans merged ranges crossing this row from firstColumnIndex to the last sheet column and
		/// returns the smallest left column, or one past the maximum column index when there are
		/// none.
		/// </summary>
		int GetLeftMergedCellColumnIndex(int rowIndex, int firstColumnIndex) {
			CellRange columnRange = new CellRange(Sheet, new CellPosition(firstColumnIndex, rowIndex), new CellPosition(IndicesChecker.MaxColumnIndex, rowIndex));
			int result = IndicesChecker.MaxColumnIndex + 1;
			foreach (CellRange cellRange in Sheet.MergedCells.GetMergedCellRangesIntersectsRange(columnRange))
				result = Math.Min(result, cellRange.LeftColumnIndex);
			return result;
		}
		/// <summary>
		/// Scans merged ranges crossing this row from column 0 to firstColumnIndex and returns the
		/// largest right column, or -1 when there are none.
		/// </summary>
		int GetRightMergedCellColumnIndex(int rowIndex, int firstColumnIndex) {
			CellRange columnRange = new CellRange(Sheet, new CellPosition(0, rowIndex), new CellPosition(firstColumnIndex, rowIndex));
			int result = -1;
			foreach (CellRange cellRange in Sheet.MergedCells.GetMergedCellRangesIntersectsRange(columnRange))
				result = Math.Max(result, cellRange.RightColumnIndex);
			return result;
		}
		/// <summary>
		/// Model-cell test for unrotated text spilling toward the given side: shrink-to-fit,
		/// wrapping, non-text values, formula display and pivot-button cells all block it, and the
		/// horizontal alignment must be the given side, Center, CenterContinuous or General.
		/// </summary>
		bool CellTextCanOvercomeBounds(ICell cell, XlHorizontalAlignment direction) {
			IActualCellAlignmentInfo cellAlignment = cell.ActualAlignment;
			if (cellAlignment.ShrinkToFit || cellAlignment.WrapText || !cell.Value.IsText || Sheet.ActiveView.ShowFormulas)
				return false;
			XlHorizontalAlignment alignment = cellAlignment.Horizontal;
			if (alignment != direction && alignment != XlHorizontalAlignment.CenterContinuous && alignment != XlHorizontalAlignment.Center && alignment != XlHorizontalAlignment.General)
				return false;
			if (cell.PivotButton)
				return false;
			return true;
		}
		/// <summary>
		/// Minimal layout-cell test applied before any long-text attempt: shrink-to-fit and cells
		/// carrying a pivot filter button never spread.
		/// </summary>
		bool CellTextCanOvercomeBoundsBasically(LayoutTileCell cell) {
			if (cell.DisplayFormat.Alignment.ShrinkToFit)
				return false;
			return !(cell.PivotLayoutCellInfo != null && cell.PivotLayoutCellInfo.FilterButton);
		}
		/// <summary>
		/// Model-cell test for rotated text: only rotated text not at plus or minus 90 degrees
		/// qualifies. Distributed and Justify count as Left, and unlike the unrotated test General
		/// alignment is not accepted.
		/// </summary>
		bool CellRotatedTextCanOvercomeBounds(ICell cell, XlHorizontalAlignment direction) {
			IActualCellAlignmentInfo actualAlignment = cell.ActualAlignment;
			if (actualAlignment.ShrinkToFit)
				return false;
			if (!RotatedTextUtils.IsRotated(actualAlignment.TextRotation))
				return false;
			if (Math.Abs(actualAlignment.TextRotation) == 90)
				return false;
			XlHorizontalAlignment alignment = actualAlignment.Horizontal;
			if (alignment == XlHorizontalAlignment.Distributed || alignment == XlHorizontalAlignment.Justify)
				alignment = XlHorizontalAlignment.Left;
			if (alignment != direction && alignment != XlHorizontalAlignment.CenterContinuous && alignment != XlHorizontalAlignment.Center)
				return false;
			return true;
		}
		/// <summary>
		/// Layout-cell test for unrotated long text: only text values, outside formula display,
		/// unwrapped, and with any horizontal alignment except Distributed, Justify or Fill,
		/// including General.
		/// </summary>
		bool CellTextCanOvercomeBounds(LayoutTileCell cell) {
			if (!cell.Value.IsText || Sheet.ActiveView.ShowFormulas)
				return false;
			LayoutCellAlignment alignment = cell.DisplayFormat.Alignment;
			if (alignment.WrapText)
				return false;
			XlHorizontalAlignment horizontal = alignment.Horizontal;
			if (horizontal == XlHorizontalAlignment.Distributed || horizontal == XlHorizontalAlignment.Justify || horizontal == XlHorizontalAlignment.Fill)
				return false;
			return true;
		}
		/// <summary>
		/// Walks every tile of the total range; tiles inside the required tile rectangle need
		/// CalculatingFully, the surrounding band only CalculatingPartially. After this loop a tile
		/// exists at every position of the total range, either kept or newly created.
		/// </summary>
		private void CalculateTiles() {
			for (int tileRowIndex = layoutRange.TotalTopTileIndex; tileRowIndex <= layoutRange.TotalBottomTileIndex; tileRowIndex++) {
				bool isInRows = tileRowIndex >= layoutRange.TopTileIndex && tileRowIndex <= layoutRange.BottomTileIndex;
				for (int tileColumnIndex = layoutRange.TotalLeftTileIndex; tileColumnIndex <= layoutRange.TotalRightTileIndex; tileColumnIndex++) {
					bool isInColumns = tileColumnIndex >= layoutRange.LeftTileIndex && tileColumnIndex <= layoutRange.RightTileIndex;
					LayoutTileState requiredState = (isInRows && isInColumns) ? LayoutTileState.CalculatingFully : LayoutTileState.CalculatingPartially;
					LayoutTile tile = layout.GetTile(tileRowIndex, tileColumnIndex);
					// State comparison follows the enum's declared order: a missing tile or one
					// below the required state is replaced by a new tile, and others are kept as
					// they are.
					if (tile == null || tile.State < requiredState) {
						tile = new LayoutTile();
						tile.State = requiredState;
						CellRange tileRange = layout.GetTileCellRange(Sheet, tileRowIndex, tileColumnIndex);
						LayoutTileCalculationInfo calculationInfo = new LayoutTileCalculationInfo(tile, tileRowIndex, tileColumnIndex, tileRange, requiredState);
						CalculateTile(calculationInfo);
						// The tile is stored only after CalculateTile has filled it.
						layout.SetTile(tile, tileRowIndex, tileColumnIndex);
					}
				}
			}
		}
		/// <summary>
		/// Formatting for tables, columns and rows goes first, so the per-cell SetCellFormat calls
		/// in ApplyCells come after them for the same slots; sparklines are added last.
		/// </summary>
		private void CalculateTile(LayoutTileCalculationInfo tileInfo) {
			ApplyTileFormatting(tileInfo);
			ApplyCells(tileInfo);
			ApplyHyperlinks(tileInfo);
			ApplyConditionalFormattings(tileInfo);
			ApplySparklines(tileInfo);
		}
		#region Applying formatting
		/// <summary>
		/// Tables and pivot tables first, then whole-column styles, then whole-row styles, so row
		/// styles are set after column styles for the same slots.
		/// </summary>
		private void ApplyTileFormatting(LayoutTileCalculationInfo tileInfo) {
			ApplyTableFormatting(tileInfo);
			ApplyColumnFormatting(tileInfo);
			ApplyRowFormatting(tileInfo);
		}
		/// <summary>
		/// Both regular and pivot tables overlapping the tile get table formatting; pivot tables
		/// also get their button and indent information via ApplyPivotIndent.
		/// </summary>
		private void ApplyTableFormatting(LayoutTileCalculationInfo tileInfo) {
			CellRange tileRange = tileInfo.TileRange;
			List<Table> tables = Sheet.Tables.GetItems(tileRange.TopLeft, tileRange.BottomRight, true);
			foreach (Table table in tables) {
				formatBuilder.ApplyTableFormatting(tileInfo, table);
			}
			List<PivotTable> pivotTables = Sheet.PivotTables.GetItems(tileRange.TopLeft, tileRange.BottomRight, true);
			foreach (PivotTable pivotTable in pivotTables) {
				formatBuilder.ApplyTableFormatting(tileInfo, pivotTable);
				ApplyPivotIndent(tileInfo, pivotTable);
			}
		}
		/// <summary>
		/// Maps sheet rows to tile row slots counting only visible rows, so hidden rows take no
		/// slot. Example: tile rows 100..110 with 103..104 hidden yield ranges 100..102 and
		/// 105..110, and row 106 lands in slot 3 + (106 - 105) = 4.
		/// </summary>
		private void ApplyRowFormatting(LayoutTileCalculationInfo tileInfo) {
			CellRange tileRange = tileInfo.TileRange;
			int inTileRowIndex = 0;
			foreach (IIndexRange range in Sheet.Rows.RowsVisibility.GetRowsIndexesRangeEnumerable(tileRange.TopRowIndex, tileRange.BottomRowIndex, true)) {
				foreach (Row row in Sheet.Rows.GetExistingRows(range.StartIndex, range.EndIndex, false)) {
					int indexOffset = row.Index - range.StartIndex;
					int applyRowIndex = inTileRowIndex + indexOffset;
					if (row.ApplyStyle) {
						// A styled row sets its format on every one of the 32 column slots in the
						// tile.
						for (int i = 0; i < 32; i++) {
							formatBuilder.SetCellFormat(tileInfo.Tile, applyRowIndex, i, row.FormatIndex);
						}
					}
				}
				// The slot counter advances by the whole visible range, including rows that have
				// no Row object.
				inTileRowIndex += (range.EndIndex - range.StartIndex + 1);
			}
		}
		/// <summary>
		/// Maps visible column ranges to tile column slots; each styled column range fills all 128
		/// row slots for each of its columns.
		/// </summary>
		private void ApplyColumnFormatting(LayoutTileCalculationInfo tileInfo) {
			CellRange tileRange = tileInfo.TileRange;
			int inTileColumnIndex = 0;
			foreach (Column column in Sheet.Columns.GetVisibleColumnRanges(tileRange.LeftColumnIndex, tileRange.RightColumnIndex)) {
				int columnCount = column.EndIndex - column.StartIndex + 1;
				if (column.ApplyStyle) {
					for (int i = 0; i < 128; i++) {
						for (int j = 0; j < columnCount; j++)
							formatBuilder.SetCellFormat(tileInfo.Tile, i, (inTileColumnIndex + j), column.FormatIndex);
					}
				}
				// Advances past the range even when it has no style, keeping later columns in the
				// right slots.
				inTileColumnIndex += columnCount;
			}
		}
		/// <summary>
		/// Intersects the pivot table with the tile, converts each area's model rows and columns to
		/// in-tile grid item indices, and attaches pivot button info, plus the collapsed state for
		/// collapse buttons, to cells that have it in the pivot's layout cache.
		/// </summary>
		private void ApplyPivotIndent(LayoutTileCalculationInfo tileInfo, PivotTable table) {
			VariantValue intersect = table.WholeRange.IntersectionWith(tileInfo.TileRange);
			CellRangeBase cellRanges = intersect.CellRangeValue;
			TileGridItems rows = layout.GridRows[tileInfo.TileY];
			TileGridItems columns = layout.GridColumns[tileInfo.TileX];
			foreach (CellRange cellRange in cellRanges.GetAreasEnumerable()) {
				int startRow = rows.GetFarItemIndex(cellRange.TopRowIndex);
				int endRow = rows.GetNearItemIndex(cellRange.BottomRowIndex);
				int startColumn = columns.GetFarItemIndex(cellRange.LeftColumnIndex);
				int endColumn = columns.GetFarItemIndex(cellRange.RightColumnIndex);
				for (int rowIndex = startRow; rowIndex <= endRow; rowIndex++) {
					GridItem row = rows[rowIndex];
					for (int columnIndex = startColumn; columnIndex <= endColumn; columnIndex++) {
						GridItem column = columns[columnIndex];
						CellPosition position = new CellPosition(column.ModelIndex, row.ModelIndex);
						PivotLayoutCellInfo pivotLayoutCellInfo;
						if (table.LayoutCellCache.TryGetButtonInfo(position, out pivotLayoutCellInfo)) {
							LayoutTileCell cell = tileInfo.Tile.GetCellOrCreate(rowIndex, columnIndex);
							cell.PivotLayoutCellInfo = pivotLayoutCellInfo;
							if (pivotLayoutCellInfo.CollapseButton)
								cell.IsPivotButtonCollapsed = table.ItemIsCollapsed(pivotLayoutCellInfo.FieldIndex, pivotLayoutCellInfo.ItemIndex);
						}
					}
				}
			}
		}
		#endregion
		#region Applying cells
		/// <summary>
		/// Same visible-row slot mapping as ApplyRowFormatting, but each existing row is handed to
		/// ApplyCellsForRow.
		/// </summary>
		private void ApplyCells(LayoutTileCalculationInfo tileInfo) {
			CellRange tileRange = tileInfo.TileRange;
			int inTileRowIndex = 0;
			foreach (IIndexRange range in Sheet.Rows.RowsVisibility.GetRowsIndexesRangeEnumerable(tileRange.TopRowIndex, tileRange.BottomRowIndex, true)) {
				foreach (Row row in Sheet.Rows.GetExistingRows(range.StartIndex, range.EndIndex, false)) {
					int indexOffset = row.Index - range.StartIndex;
					int applyRowIndex = inTileRowIndex + indexOffset;
					ApplyCellsForRow(tileInfo, row, applyRowIndex);
				}
				inTileRowIndex += (range.EndIndex - range.StartIndex + 1);
			}
		}
		/// <summary>
		/// Same visible-column slot mapping as ApplyColumnFormatting, over existing cells only, so
		/// empty slots get no tile cell here; each cell gets its format, value and binding flags.
		/// </summary>
		private void ApplyCellsForRow(LayoutTileCalculationInfo tileInfo, Row row, int inTileRowIndex) {
			CellRange tileRange = tileInfo.TileRange;
			int inTileColumnIndex = 0;
			foreach (IIndexRange range in Sheet.Columns.GetVisibleColumnRanges(tileRange.LeftColumnIndex, tileRange.RightColumnIndex)) {
				foreach (ICell cell in row.Cells.GetExistingCells(range.StartIndex, range.EndIndex, false)) {
					int indexOffset = cell.ColumnIndex - range.StartIndex;
					int cellInTileColumnIndex = inTileColumnIndex + indexOffset;
					LayoutTileCell tileCell = tileInfo.Tile.GetCellOrCreate(inTileRowIndex, cellInTileColumnIndex);
					formatBuilder.SetCellFormat(tileInfo.Tile, inTileRowIndex, cellInTileColumnIndex, cell.FormatIndex);
					ApplyCellData(cell, tileCell);
					ApplyBindingAttributes(cell, tileCell);
				}
				inTileColumnIndex += (range.EndIndex - range.StartIndex + 1);
			}
		}
		/// <summary>
		/// Copies the value and gives the tile cell a fresh text format, replacing any earlier one.
		/// The text stays empty here except in formula display or mail-merge display; otherwise it
		/// is filled later by ApplyNumberFormat.
		/// </summary>
		private void ApplyCellData(ICell cell, LayoutTileCell tileCell) {
			tileCell.Value = cell.Value;
			LayoutCellTextFormat textFormat = new LayoutCellTextFormat();
			// In formula display a formula cell shows its body, or an empty text when the sheet is
			// protected and the cell is hidden.
			if (Sheet.ActiveView.ShowFormulas) {
				if (cell.HasFormula) {
					tileCell.HasFormula = true;
					textFormat.Text = Sheet.IsProtected && cell.ActualProtection.Hidden ? string.Empty : cell.FormulaBody;
				}
			} else if (Sheet.Workbook.ShowMailMergeRanges) {
				if (cell.Value.IsError) {
					tileCell.HasFormula = true;
					textFormat.Text = cell.FormulaBody;
				}
			}
			tileCell.TextFormat = textFormat;
		}
		/// <summary>
		/// Sets the binding flags only for formulas containing an internal function; the visitor
		/// walks the expression tree to find field and picture functions, and flags stay unset when
		/// neither is found.
		/// </summary>
		private void ApplyBindingAttributes(ICell cell, LayoutTileCell tileCell) {
			FormulaBase formula = cell.Formula;
			if (formula == null)
				return;
			if (!formula.ContainsInternalFunction())
				return;
			FunctionFieldFinderVisitor visitor = new FunctionFieldFinderVisitor();
			visitor.Process(formula.Expression);
			if (!visitor.HaveFunctionField && !visitor.HaveFunctionFieldPicture)
				return;
			tileCell.HasBindingField = visitor.HaveFunctionField;
			tileCell.HasBindingPicture = visitor.HaveFunctionFieldPicture;
		}
		#endregion
		#region Applying conditional formattings
		/// <summary>
		/// Gathers conditional formattings covering the tile range and passes them to the format
		/// builder only when there is at least one.
		/// </summary>
		private void ApplyConditionalFormattings(LayoutTileCalculationInfo tileInfo) {
			CellRange tileRange = tileInfo.TileRange;
			List<ConditionalFormatting> formattings =
				Sheet.ConditionalFormattings.GetConditionalFormattings(tileRange.TopLeft, tileRange.BottomRight);
			if (formattings.Count > 0) {
				formatBuilder.ApplyConditionalFormattings(tileInfo, formattings);
			}
		}
		/// <summary>
		/// Single-position version used for merged top-left cells built outside a tile's format key
		/// table.
		/// </summary>
		private void ApplyConditionalFormattingForMergedCell(LayoutTileCell tileCell, PrecalculatedFormattingKey formatKey, CellPosition cellPosition) {
			IList<ConditionalFormatting> formattings = Sheet.ConditionalFormattings.
				GetConditionalFormattings(cellPosition.Column, cellPosition.Row);
			if (formattings.Count > 0)
				formatBuilder.ApplyConditionalFormattingsForMergedCell(formattings, tileCell, formatKey, cellPosition);
		}
		#endregion
		#region ApplyingHyperlinks
		void ApplyHyperlinks(LayoutTileCalculationInfo tileInfo) {
		}
		/// <summary>
		/// Creates the text format on demand; a null hyperlink leaves the cell unchanged.
		/// </summary>
		void ApplyHyperlink(LayoutTileCell tileCell, ModelHyperlink hyperlink) {
			if (hyperlink != null) {
				if (tileCell.TextFormat == null)
					tileCell.TextFormat = new LayoutCellTextFormat();
				tileCell.TextFormat.Hyperlink = hyperlink;
			}
		}
		/// <summary>
		/// Looks up the hyperlink by sheet position and attaches it through the overload above.
		/// </summary>
		void ApplyHyperlink(CellPosition cellPosition, LayoutTileCell tileCell) {
			ModelHyperlink hyperlink = Sheet.Hyperlinks.TryGetHyperlink(cellPosition);
			ApplyHyperlink(tileCell, hyperlink);
		}
		#endregion
		#region Applying merged cells
		/// <summary>
		/// Uses the merged ranges collected during expansion, one layout pass per range.
		/// </summary>
		private void ApplyMergedCells() {
			foreach (CellRange mergedRange in mergedCells)
				ApplyMergedCell(mergedRange);
		}
		/// <summary>
		/// Lays out one merged range: finds its top-left and bottom-right layout positions,
		/// prepares the top-left cell's text over the whole merged bounds, adds a tile range to
		/// every calculating tile it spans, and flags all its cells inside the total range as
		/// merged.
		/// </summary>
		private void ApplyMergedCell(CellRange mergedRange) {
			CellPosition topLeftPosition = mergedRange.TopLeft;
			LayoutPosition topLeftTileExactCellPosition = layout.GetLayoutPosition(topLeftPosition);
			LayoutPosition bottomRightTileCellPosition = layout.GetNearLayoutPosition(mergedRange.BottomRight);
			LayoutPosition topLeftTileCellPosition;
			// When the exact top-left cell has no layout position, the far position is used
			// instead, and the range is skipped if either end is missing or the ends are inverted.
			if (topLeftTileExactCellPosition.IsEmpty) {
				topLeftTileCellPosition = layout.GetFarLayoutPosition(topLeftPosition);
				if (topLeftTileCellPosition.IsEmpty || bottomRightTileCellPosition.IsEmpty)
					return;
				if (topLeftTileCellPosition.PositionX > bottomRightTileCellPosition.PositionX || topLeftTileCellPosition.PositionY > bottomRightTileCellPosition.PositionY)
					return;
			} else
				topLeftTileCellPosition = topLeftTileExactCellPosition;
			LayoutTileCell topLeftCell = PrepareTopLeftCell(topLeftPosition, topLeftTileExactCellPosition, topLeftTileCellPosition);
			Rectangle bounds = layout.GetCellRangeBounds(topLeftTileCellPosition, bottomRightTileCellPosition);
			// Text bounds, number formatting and string format are computed only for a non-empty
			// value, using the full merged width.
			if (!topLeftCell.Value.IsEmpty) {
				topLeftCell.TextFormat.TextBounds = layout.TextBoundsCalculator.CreateTextBounds(bounds, topLeftCell);
				ApplyNumberFormat(topLeftCell, topLeftCell.TextFormat.TextBounds.Width);
				topLeftCell.TextFormat.StringFormat = layout.TextBoundsCalculator.PrepareStringFormat(topLeftCell);
			}
			// Offsets of the top-left cell inside its own tile, summed from the extents of the
			// slots before it; a slot index of 0 asks for the extent of an empty run.
			int xCoordinate = this.layout.GridColumns[topLeftTileCellPosition.TileX].GetExtent(0, topLeftTileCellPosition.TileCellX - 1);
			int yCoordinate = this.layout.GridRows[topLeftTileCellPosition.TileY].GetExtent(0, topLeftTileCellPosition.TileCellY - 1);
			// Each spanned tile in CalculatingFully gets a range with bounds shifted into its own
			// coordinates. Moving right subtracts the previous tile's width: with the top-left at
			// x = 50 in a 300-wide tile, the next tile sees x = -250.
			for (int tileRowIndex = topLeftTileCellPosition.TileY; tileRowIndex <= bottomRightTileCellPosition.TileY; tileRowIndex++) {
				int currentTileCoordinateX = xCoordinate;
				for (int tileColumnIndex = topLeftTileCellPosition.TileX; tileColumnIndex <= bottomRightTileCellPosition.TileX; tileColumnIndex++) {
					LayoutTile tile = layout.GetTile(tileRowIndex, tileColumnIndex);
					if (tile != null && tile.State == LayoutTileState.CalculatingFully) {
						LayoutTileRange tileRange = new LayoutTileRange(topLeftTileCellPosition, topLeftTileCellPosition, bottomRightTileCellPosition);
						tileRange.CopyFrom(topLeftCell);
						Rectangle cellBounds = bounds;
						cellBounds.Offset(currentTileCoordinateX, yCoordinate);
						tileRange.Bounds = cellBounds;
						tileRange.IsMergedCell = true;
						// The text centre is half the merged width, measured from the merged
						// range's left edge.
						tileRange.TextCenterX = bounds.Width / 2;
						tile.Ranges.Add(tileRange);
					}
					currentTileCoordinateX -= this.layout.GridColumns[tileColumnIndex].Extent;
				}
				yCoordinate -= this.layout.GridRows[tileRowIndex].Extent;
			}
			topLeftCell.IsMergedCell = true;
			// Flagging is clipped to the total range so only calculated tiles are indexed.
			int calculatedRowsFirstIndex = Math.Max(mergedRange.TopRowIndex, layoutRange.TotalRange.TopRowIndex);
			int calculatedRowsLastIndex = Math.Min(mergedRange.BottomRowIndex, layoutRange.TotalRange.BottomRowIndex);
			int calculatedColumnsFirstIndex = Math.Max(mergedRange.LeftColumnIndex, layoutRange.TotalRange.LeftColumnIndex);
			int calculatedColumnsLastIndex = Math.Min(mergedRange.RightColumnIndex, layoutRange.TotalRange.RightColumnIndex);
			int rowIndex = 0;
			foreach (LayoutCoordinate positionY in this.layout.GridRows.Positions(calculatedRowsFirstIndex, calculatedRowsLastIndex)) {
				int columnIndex = 0;
				foreach (LayoutCoordinate positionX in this.layout.GridColumns.Positions(calculatedColumnsFirstIndex, calculatedColumnsLastIndex)) {
					LayoutTileCell cell = layout.Tiles[positionY.Tile, positionX.Tile].GetCellOrCreate(positionY.InTile, positionX.InTile);
					cell.IsMergedCell = true;
					// Every cell except the top-left has interior borders removed, with the flags
					// telling whether it lies past the first column and past the first row.
					if (columnIndex > 0 || rowIndex > 0)
						formatBuilder.RemoveBordersFromMergedCells(cell, columnIndex > 0, rowIndex > 0);
					columnIndex++;
				}
				rowIndex++;
			}
		}
		/// <summary>
		/// Returns the layout cell that hosts the merged range's content. If the exact top-left
		/// cell is laid out in an existing tile, that cell is reused, its format refreshed when
		/// needed, and its data left as ApplyCells set it. Otherwise a cell at the far position, or
		/// a detached cell when no tile exists, is filled from the model top-left cell.
		/// </summary>
		private LayoutTileCell PrepareTopLeftCell(CellPosition topLeftPosition, LayoutPosition topLeftTileExactCellPosition, LayoutPosition topLeftTileCellPosition) {
			LayoutTileCell topLeftCell;
			PrecalculatedFormattingKey formatKey = null;
			if (!topLeftTileExactCellPosition.IsEmpty) {
				LayoutTile existingTile = layout.GetTile(topLeftTileExactCellPosition);
				if (existingTile != null) {
					topLeftCell = existingTile.GetCellOrCreate(topLeftTileExactCellPosition.TileCellY, topLeftTileExactCellPosition.TileCellX);
					// The display format is rebuilt from the tile's format key when the cell has
					// none or the tile is not yet Fully.
					if (topLeftCell.DisplayFormat == null || existingTile.State < LayoutTileState.Fully) {
						formatKey = existingTile.GetFormatKey(topLeftTileExactCellPosition.TileCellY, topLeftTileExactCellPosition.TileCellX);
						if (formatKey != null)
							CreateLayoutCellFormat(topLeftCell, formatKey);
					}
					return topLeftCell;
				} else
					topLeftCell = new LayoutTileCell();
			} else {
				LayoutTile existingTile = layout.GetTile(topLeftTileCellPosition);
				if (existingTile != null) {
					topLeftCell = existingTile.GetCellOrCreate(topLeftTileCellPosition.TileCellY, topLeftTileCellPosition.TileCellX);
					// A Fully tile whose cell already has a display format is returned unchanged;
					// otherwise its format key is taken for SetFormatting.
					if (topLeftCell.DisplayFormat == null || existingTile.State < LayoutTileState.Fully)
						formatKey = existingTile.GetFormatKey(topLeftTileCellPosition.TileCellY, topLeftTileCellPosition.TileCellX);
					else
						return topLeftCell;
				} else
					topLeftCell = new LayoutTileCell();
			}
			// The model cell may be absent; hyperlink, comment indicator and formatting are still
			// applied so the merged area shows them.
			ICell cell = Sheet.TryGetCell(topLeftPosition.Column, topLeftPosition.Row);
			ApplyHyperlink(topLeftPosition, topLeftCell);
			if (cell != null)
				ApplyCellData(cell, topLeftCell);
			ApplyComments(topLeftPosition, topLeftCell);
			SetFormatting(topLeftCell, formatKey, cell, topLeftPosition);
			return topLeftCell;
		}
		/// <summary>
		/// Without a precalculated key, one is built from the cell, row or column format index and
		/// conditional formatting for this position is applied to it before the display format is
		/// created.
		/// </summary>
		private void SetFormatting(LayoutTileCell tileCell, PrecalculatedFormattingKey formatKey, ICell cell, CellPosition cellPosition) {
			if (formatKey == null) {
				int cellFormatting = GetCellFormatting(cell, cellPosition);
				formatKey = formatBuilder.CreateFormatKeyAndSetCellFormat(cellFormatting);
				ApplyConditionalFormattingForMergedCell(tileCell, formatKey, cellPosition);
			}
			CreateLayoutCellFormat(tileCell, formatKey);
		}
		/// <summary>
		/// Format precedence: the cell's own index, then a styled row, then a styled column, and -1
		/// when none applies.
		/// </summary>
		private int GetCellFormatting(ICell cell, CellPosition cellPosition) {
			if (cell != null)
				return cell.FormatIndex;
			Row row = Sheet.Rows.TryGetRow(cellPosition.Row);
			if (row != null && row.ApplyStyle)
				return row.FormatIndex;
			Column column = Sheet.Columns.TryGetColumn(cellPosition.Column);
			if (column != null && column.ApplyStyle)
				return column.FormatIndex;
			return -1;
		}
		#endregion
		#region Preparing cells
		/// <summary>
		/// Prepares text for every one of the 128 row slots in each tile row of the total range.
		/// </summary>
		void PrepareCells() {
			for (int yTileIndex = layoutRange.TotalTopTileIndex; yTileIndex <= layoutRange.TotalBottomTileIndex; yTileIndex++)
				for (int yCellIndex = 0; yCellIndex < 128; yCellIndex++)
					PrepareRow(yTileIndex, yCellIndex);
		}
		/// <summary>
		/// Walks one row slot across all tiles of the total range, keeping the last three non-empty
		/// cells. A cell is prepared only once the next non-empty cell is found, so its spill room
		/// is bounded by both neighbours. Example: non-empty slots 2, 7 and 15; at 7 cell 2 is
		/// prepared between the sentinel and 7, at 15 cell 7 between 2 and 15, and after the loop
		/// cell 15 between 7 and the maximum column.
		/// </summary>
		private void PrepareRow(int tileY, int tileCellY) {
			LayoutTileCell firstExistingCell = null;
			LayoutTileState firstCellTileState = LayoutTileState.None;
			// The starting position is slot 31 of the tile left of the total range, acting as the
			// left boundary before any non-empty cell is seen.
			LayoutPosition firstExistingCellPosition = new LayoutPosition(tileY, this.layoutRange.TotalLeftTileIndex - 1, tileCellY,
				31);
			LayoutPosition secondExistingCellPosition = firstExistingCellPosition;
			for (int tileX = layoutRange.TotalLeftTileIndex; tileX <= layoutRange.TotalRightTileIndex; tileX++) {
				LayoutTile tile = this.layout.GetTile(tileY, tileX);
				// CalculateTiles left a tile at every position of the total range, so the tile is
				// used without a null check.
				LayoutTileState tileState = tile.State;
				for (int tileCellX = 0; tileCellX < 32; tileCellX++) {
					LayoutTileCell tileCell;
					// Cells in tiles still calculating get their display format from the format
					// key table, and slots without a key are skipped; completed tiles use only
					// cells they already hold.
					if (tileState == LayoutTileState.CalculatingFully || tileState == LayoutTileState.CalculatingPartially) {
						PrecalculatedFormattingKey formatKey = tile.GetFormatKey(tileCellY, tileCellX);
						if (formatKey == null)
							continue;
						tileCell = tile.GetCellOrCreate(tileCellY, tileCellX);
						CreateLayoutCellFormat(tileCell, formatKey);
					} else {
						tileCell = tile[tileCellY, tileCellX];
						if (tileCell == null)
							continue;
					}
					// Empty cells are not neighbours, so text may spill across them.
					if (!tileCell.Value.IsEmpty) {
						LayoutPosition thirdExistingCellPosition = new LayoutPosition(tileY, tileX, tileCellY, tileCellX);
						if (firstExistingCell != null)
							PrepareCellText(firstExistingCell, firstCellTileState, secondExistingCellPosition,
								firstExistingCellPosition, thirdExistingCellPosition);
						firstExistingCellPosition = secondExistingCellPosition; 
						secondExistingCellPosition = thirdExistingCellPosition;
						firstExistingCell = tileCell;
						firstCellTileState = tileState;
					}
				}
			}
			// The last non-empty cell is bounded on the right by the maximum available column.
			if (firstExistingCell != null) {
				LayoutPosition thirdExistingCellPosition = new LayoutPosition(new LayoutCoordinate(tileY, tileCellY), GetMaxAvailableColumnPosition());
				PrepareCellText(firstExistingCell, firstCellTileState, secondExistingCellPosition, firstExistingCellPosition, thirdExistingCellPosition);
			}
		}
		/// <summary>
		/// Returns the slot just past the last grid item of the rightmost total tile, since Count
		/// is one past the last index; subclasses may move this bound.
		/// </summary>
		protected virtual LayoutCoordinate GetMaxAvailableColumnPosition() {
			int rightTileIndex = layoutRange.TotalRightTileIndex;
			int rightCellIndex = this.layout.GridColumns[rightTileIndex].Count;
			return new LayoutCoordinate(rightTileIndex, rightCellIndex);
		}
		/// <summary>
		/// Sets the cell's text bounds and, in calculating tiles, its formatted text and string
		/// format, then tries to spread long text between its neighbours. CenterContinuous cells
		/// first absorb following CenterContinuous cells, and when no long-text range is made the
		/// cell keeps bounds within its own width.
		/// </summary>
		private void PrepareCellText(LayoutTileCell cell, LayoutTileState tileState, LayoutPosition cellPosition, LayoutPosition firstExistingCellPosition, LayoutPosition thirdExistingCellPosition) {
			if (cell.IsMergedCell)
				return;
			int cellWidth = this.layout.GridColumns[cellPosition.PositionX].Extent;
			LayoutPosition rightCellPosition = cellPosition;
			XlHorizontalAlignment horizontal = cell.DisplayFormat.Alignment.Horizontal;
			if (tileState != LayoutTileState.Fully && horizontal == XlHorizontalAlignment.CenterContinuous) {
				// Free slots between this cell and the next non-empty one, with 32 slots per tile.
				// Example: cell at tile 1 slot 30 and next at tile 2 slot 3 gives 67 - 62 - 1 = 4
				// free slots.
				int availableCellsCount = thirdExistingCellPosition.TileX * 32 + thirdExistingCellPosition.TileCellX - (rightCellPosition.TileX * 32 + rightCellPosition.TileCellX) - 1;
				if (availableCellsCount > 0) {
					CenterContinuousCellsRange range = CalculateCenterContinuousCellsRange(cell, cellPosition, availableCellsCount);
					cellWidth += range.Width;
					rightCellPosition = range.RightCellPosition;
				}
			}
			int rowHeight = this.layout.GridRows[cellPosition.PositionY].Extent;
			Rectangle rectangle = new Rectangle(0, 0, cellWidth, rowHeight);
			Rectangle textBounds = this.layout.TextBoundsCalculator.CreateTextBounds(rectangle, cell);
			cell.TextFormat.TextBounds = textBounds;
			int availableTextWidth = textBounds.Width;
			bool existsButton = false;
			// Only tiles being calculated get their text formatted and string format prepared;
			// Fully tiles keep what they already hold.
			if (tileState != LayoutTileState.Fully) {
				ApplyNumberFormat(cell, availableTextWidth);
				existsButton = CorrectAlignmentForCellWithPivotButton(cell, availableTextWidth);
				cell.TextFormat.StringFormat = layout.TextBoundsCalculator.PrepareStringFormat(cell);
			}
			bool isLongText = false;
			// Long text is tried only when the basic test passes, and not for an originally
			// right-aligned cell whose pivot button forced the switch to left alignment.
			if (CellTextCanOvercomeBoundsBasically(cell))
				if (!existsButton || horizontal != XlHorizontalAlignment.Right)
					isLongText = PrepareLongText(cell, tileState, cellPosition, rightCellPosition, firstExistingCellPosition, thirdExistingCellPosition,
						cellWidth, availableTextWidth);
			if (tileState != LayoutTileState.Fully && !isLongText) {
				// A CenterContinuous cell that did not spread still gets a range over the cells it
				// absorbed, if it absorbed any.
				if (horizontal == XlHorizontalAlignment.CenterContinuous)
					isLongText = CreateRange(cell, rightCellPosition, cellWidth, cellPosition, rightCellPosition);
				if (!isLongText) {
					// Bounds are recomputed because the pivot correction changed the alignment
					// after the first bounds were made.
					if (existsButton)
						textBounds = this.layout.TextBoundsCalculator.CreateTextBounds(rectangle, cell);
					// Degenerate bounds become empty so nothing is drawn for them.
					if (textBounds.Height <= 0 || textBounds.Width <= 0)
						textBounds = Rectangle.Empty;
					cell.TextFormat.TextBounds = textBounds;
				}
			}
		}
		/// <summary>
		/// For a pivot cell with an indent that is right, center or center-continuous aligned,
		/// switches it to left alignment when the measured text is wider than the available width.
		/// The display format and alignment are cloned first, so the object the cell held before is
		/// left unmodified. Returns whether the switch happened.
		/// </summary>
		private bool CorrectAlignmentForCellWithPivotButton(LayoutTileCell cell, int availableTextWidth) {
			if (cell.PivotLayoutCellInfo != null && cell.PivotLayoutCellInfo.Indent) {
				LayoutCellAlignment alignment = cell.DisplayFormat.Alignment;
				XlHorizontalAlignment horizontalAlignment = alignment.Horizontal;
				if (horizontalAlignment == XlHorizontalAlignment.Right || horizontalAlignment == XlHorizontalAlignment.Center || horizontalAlignment == XlHorizontalAlignment.CenterContinuous) {
					int textWidth = layout.TextBoundsCalculator.CalculateTextWidth(cell.TextFormat.Text, cell.DisplayFormat.FontInfo, Sheet.Workbook.FontCache);
					if (availableTextWidth < textWidth) {
						PrecalculatedFormatting displayFormat = cell.DisplayFormat.Clone();
						alignment = displayFormat.Alignment.Clone();
						alignment.SetHorizontal(XlHorizontalAlignment.Left);
						displayFormat.Alignment = alignment;
						cell.DisplayFormat = displayFormat;
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Chooses how far text may spread: rotated text that is not vertical may use the whole
		/// total column range on both sides, while plain text is limited to the columns between its
		/// previous and next non-empty neighbours. The removed 2 keeps the bounding positions
		/// themselves out of the count.
		/// </summary>
		private bool PrepareLongText(LayoutTileCell cell, LayoutTileState tileState, LayoutPosition cellPosition, LayoutPosition rightCellPosition, LayoutPosition firstExistingCellPosition, LayoutPosition thirdExistingCellPosition, int cellWidth, int availableTextWidth) {
			LayoutCellAlignment alignment = cell.DisplayFormat.Alignment;
			if (RotatedTextUtils.IsRotated(alignment.TextRotation)) {
				if (Math.Abs(alignment.TextRotation) != 90) {
					XlHorizontalAlignment cellHorizontal = alignment.Horizontal;
					LayoutCoordinate maxAvailableColumnPosition = GetMaxAvailableColumnPosition();
					int availableCellsOnTheRight = this.layout.GridColumns.GetCount(cellPosition.PositionX, maxAvailableColumnPosition, 32) - 2;
					// The left bound is the slot just before the first slot of the leftmost total
					// tile.
					int availableCellsOnTheLeft = this.layout.GridColumns.GetCount(new LayoutCoordinate(layoutRange.TotalLeftTileIndex, -1),
						cellPosition.PositionX, 32) - 2;
					if (cellHorizontal == XlHorizontalAlignment.Distributed || cellHorizontal == XlHorizontalAlignment.Justify)
						cellHorizontal = XlHorizontalAlignment.Left;
					return AddLongText(cell, tileState, cellWidth, availableTextWidth, cellPosition, cellPosition, cellHorizontal, availableCellsOnTheRight, availableCellsOnTheLeft);
				}
			} else if (CellTextCanOvercomeBounds(cell)) {
				XlHorizontalAlignment horizontal = alignment.Horizontal;
				int availableCellsOnTheLeft = this.layout.GridColumns.GetCount(firstExistingCellPosition.PositionX, cellPosition.PositionX,
					32) - 2;
				int availableCellsOnTheRight = this.layout.GridColumns.GetCount(rightCellPosition.PositionX, thirdExistingCellPosition.PositionX,
					32) - 2;
				return AddLongText(cell, tileState, cellWidth, availableTextWidth, cellPosition, rightCellPosition, horizontal, availableCellsOnTheRight, availableCellsOnTheLeft);
			}
			return false;
		}
		/// <summary>
		/// Walks right from the cell across up to availableCellsCount slots, wrapping to the next
		/// tile after slot 31. It stops before a missing, merged or non-CenterContinuous cell,
		/// stepping back one slot, or to slot 31 of the previous tile. Each absorbed cell loses its
		/// vertical border and adds its column width. Returns the last absorbed position and the
		/// added width.
		/// </summary>
		private CenterContinuousCellsRange CalculateCenterContinuousCellsRange(LayoutTileCell cell, LayoutPosition cellPosition, int availableCellsCount) {
			int totalWidth = 0;
			int tileX = cellPosition.TileX;
			int tileCellX = cellPosition.TileCellX;
			LayoutTile tile = layout.GetTile(cellPosition.TileY, tileX);
			LayoutTileCell currentCell = cell;
			for (int cellCount = 0; cellCount < availableCellsCount; cellCount++) {
				tileCellX += 1;
				if (tileCellX >= 32) {
					tileX += 1;
					tileCellX = 0;
					tile = layout.GetTile(cellPosition.TileY, tileX);
				}
				currentCell = tile[cellPosition.TileCellY, tileCellX];
				if (currentCell == null || currentCell.IsMergedCell || currentCell.DisplayFormat.Alignment.Horizontal != XlHorizontalAlignment.CenterContinuous) {
					tileCellX -= 1;
					if (tileCellX >= 0)
						break;
					else {
						tileX -= 1;
						tileCellX = 31;
						break;
					}
				}
				formatBuilder.RemoveVerticalBorder(currentCell, true);
				totalWidth += layout.GridColumns[tileX][tileCellX].Extent;
			}
			LayoutPosition rightCellPosition = new LayoutPosition(cellPosition.PositionY, new LayoutCoordinate(tileX, tileCellX));
			return new CenterContinuousCellsRange(rightCellPosition, totalWidth);
		}
		/// <summary>
		/// Measures the text, gives up on a negative width, and picks spread positions by
		/// alignment: left-aligned text grows right, right-aligned text grows left, and centred
		/// text grows both ways with half the text width against half the available width. The
		/// alignment used is read again from the cell's display format.
		/// </summary>
		private bool AddLongText(LayoutTileCell cell, LayoutTileState tileState, int cellWidth, int availableTextWidth, LayoutPosition cellPosition1, LayoutPosition cellPosition2, XlHorizontalAlignment horizontal, int availableCellsOnTheRight, int availableCellsOnTheLeft) {
			int textWidth = this.layout.TextBoundsCalculator.CalculateTextWidth(cell.TextFormat.Text, cell.DisplayFormat.FontInfo, Sheet.Workbook.FontCache);
			if (textWidth < 0)
				return false;
			horizontal = cell.DisplayFormat.Alignment.Horizontal;
			if (horizontal == XlHorizontalAlignment.Left) {
				if (availableCellsOnTheRight > 0) {
					LayoutPosition position = GetLastLongTextPosition(cellPosition2, availableCellsOnTheRight, 1, textWidth, availableTextWidth);
					return CreateRange(cell, cellPosition2, cellWidth, cellPosition1, position);
				}
			} else if (horizontal == XlHorizontalAlignment.Right) {
				if (availableCellsOnTheLeft > 0) {
					LayoutPosition position = GetLastLongTextPosition(cellPosition1, availableCellsOnTheLeft, -1, textWidth, availableTextWidth);
					return CreateRange(cell, cellPosition2, cellWidth, position, cellPosition2);
				}
			} else if (horizontal == XlHorizontalAlignment.Center || horizontal == XlHorizontalAlignment.CenterContinuous) {
				LayoutPosition leftPosition = cellPosition1;
				LayoutPosition rightPosition = cellPosition2;
				if (availableCellsOnTheLeft > 0)
					leftPosition = GetLastLongTextPosition(cellPosition1, availableCellsOnTheLeft, -1, textWidth / 2, availableTextWidth / 2);
				if (availableCellsOnTheRight > 0)
					rightPosition = GetLastLongTextPosition(cellPosition2, availableCellsOnTheRight, 1, textWidth / 2, availableTextWidth / 2);
				return CreateRange(cell, cellPosition2, cellWidth, leftPosition, rightPosition);
			}
			return false;
		}
		/// <summary>
		/// Creates a long-text range spanning the expanded positions in the host's tile row and
		/// marks the host and every covered cell. Calculating tiles get a new range carrying the
		/// host's alignment, font, cloned text format, pivot info and value; Fully tiles have their
		/// existing range for the host widened. Returns false, changing nothing, when both ends are
		/// the same position.
		/// </summary>
		private bool CreateRange(LayoutTileCell cell, LayoutPosition rightCellPosition, int cellWidth,
			LayoutPosition leftExpandedCellPosition, LayoutPosition rightExpandedCellPosition) {
			if (leftExpandedCellPosition == rightExpandedCellPosition)
				return false;
			int tileY = rightCellPosition.TileY;
			Rectangle rectangle = layout.GetCellRangeBounds(leftExpandedCellPosition, rightExpandedCellPosition);
			Rectangle textBounds = layout.TextBoundsCalculator.CreateTextBounds(rectangle, cell);
			// The variable named xCoordinate holds the vertical offset from the row extents and
			// yCoordinate the horizontal offset from the column extents; the Offset call below
			// passes them in that order.
			int xCoordinate = layout.GridRows[leftExpandedCellPosition.TileY].GetExtent(0, leftExpandedCellPosition.TileCellY - 1);
			int yCoordinate = layout.GridColumns[leftExpandedCellPosition.TileX].GetExtent(0, leftExpandedCellPosition.TileCellX - 1);
			for (int tileX = leftExpandedCellPosition.TileX; tileX <= rightExpandedCellPosition.TileX; tileX++) {
				LayoutTile tile = layout.GetTile(tileY, tileX);
				if (((tile != null) && (tile.State == LayoutTileState.CalculatingFully)) ||
					tile.State == LayoutTileState.Fully) {
					LayoutTileRange tileRange = null;
					if (tile != null && tile.State == LayoutTileState.CalculatingFully) {
						tileRange = new LayoutTileRange(rightCellPosition, leftExpandedCellPosition, rightExpandedCellPosition);
						tileRange.DisplayFormat = new PrecalculatedFormatting() {
							Alignment = cell.DisplayFormat.Alignment,
							FontInfo = cell.DisplayFormat.FontInfo,
						};
						tileRange.TextFormat = cell.TextFormat.Clone();
						tileRange.PivotLayoutCellInfo = cell.PivotLayoutCellInfo;
						tileRange.IsPivotButtonCollapsed = cell.IsPivotButtonCollapsed;
						tileRange.HasFormula = cell.HasFormula;
						tileRange.Value = cell.Value;
						tile.Ranges.Add(tileRange);
					} else if (tile.State == LayoutTileState.Fully) {
						tileRange = tile.Ranges.Find(x => x.HostCell == rightCellPosition);
						tileRange.TopLeft = leftExpandedCellPosition;
						tileRange.BottomRight = rightExpandedCellPosition;
					}
					// For centred text the centre is the host cell's midpoint measured from the
					// left expanded edge. Example: two 60-wide cells before an 80-wide host give
					// 60 + 60 + 80 - 40 = 160.
					if (cell.DisplayFormat.Alignment.Horizontal == XlHorizontalAlignment.Center || cell.DisplayFormat.Alignment.Horizontal == XlHorizontalAlignment.CenterContinuous)
						tileRange.TextCenterX = layout.GridColumns.GetExtent(leftExpandedCellPosition.PositionX, rightCellPosition.PositionX) - cellWidth / 2;
					Rectangle bounds = rectangle;
					bounds.Offset(yCoordinate, xCoordinate);
					tileRange.Bounds = bounds;
					tileRange.TextFormat.TextBounds = textBounds;
				}
				// Moving to the next tile shifts the horizontal offset left by the width of the
				// tile just passed.
				yCoordinate -= layout.GridColumns[tileX].Extent;
			}
			// Every cell in the expanded span is created if absent and flagged as covered by long
			// text.
			cell.LongTextHost = true;
			foreach (LayoutCoordinate positionY in layout.GridRows.Positions(leftExpandedCellPosition.PositionY, rightExpandedCellPosition.PositionY))
				foreach (LayoutCoordinate positionX in layout.GridColumns.Positions(leftExpandedCellPosition.PositionX, rightExpandedCellPosition.PositionX)) {
					LayoutTileCell longTextCell = layout.Tiles[positionY.Tile, positionX.Tile].GetCellOrCreate(positionY.InTile, positionX.InTile);
					longTextCell.CoveredByLongText = true;
				}
			return true;
		}
		/// <summary>
		/// Steps from the cell in the given direction, adding slot widths until the accumulated
		/// width reaches the text width or the available count runs out, and stops before a merged
		/// cell. Crossed cells in tiles not yet Fully lose the vertical border on the side facing
		/// the spread. Example: width 64, text 150, 64-wide neighbours; the first step gives 128
		/// and the second 192, so the walk stops after 2 cells.
		/// </summary>
		private LayoutPosition GetLastLongTextPosition(LayoutPosition cellPosition, int availableCellsCount, int direction, int textWidth, int cellWidth) {
			int cellCount = 0;
			int tileX = cellPosition.TileX;
			int tileCellX = cellPosition.TileCellX;
			LayoutTile tile = layout.GetTile(cellPosition.TileY, tileX);
			TileGridItems column = layout.GridColumns[tileX];
			while (cellWidth < textWidth && cellCount < availableCellsCount) {
				tileCellX += direction;
				if ((tileCellX < 0) || tileCellX >= 32) {
					tileX += direction;
					tileCellX = direction > 0 ? 0 : 31;
					tile = layout.GetTile(cellPosition.TileY, tileX);
					column = layout.GridColumns[tileX];
					if (column == null) {
						// A tile column without grid items gets its grid computed on demand before
						// its slot widths are read.
						GridCalculator.CalculateGridColumns(tileX, tileX, layout.GridColumns);
						column = layout.GridColumns[tileX];
					}
				}
				LayoutTileCell currentCell = tile[cellPosition.TileCellY, tileCellX];
				if (currentCell != null && currentCell.IsMergedCell)
					break;
				cellWidth += column[tileCellX].Extent;
				if (tile.State != LayoutTileState.Fully) {
					if (currentCell == null)
						currentCell = tile.GetCellOrCreate(cellPosition.TileCellY, tileCellX);
					formatBuilder.RemoveVerticalBorder(currentCell, direction > 0);
				}
				cellCount += 1;
			}
			// When at least one slot was taken, the hook is told the last slot reached and that
			// slot is returned; otherwise the start position comes back unchanged.
			if (cellCount > 0) {
				LayoutCoordinate surroundedCell = new LayoutCoordinate(tileX, tileCellX);
				ExpandByLongText(surroundedCell);
				return new LayoutPosition(cellPosition.PositionY, surroundedCell);
			}
			return cellPosition;
		}
		/// <summary>
		/// No-op hook called with the farthest slot reached by long text; subclasses can use it to
		/// widen their own bounds.
		/// </summary>
		protected virtual void ExpandByLongText(LayoutCoordinate last) {
		}
		/// <summary>
		/// Fills the display text and colour: error values use the behaviour's error text, other
		/// values go through the number format at the available width, and formula cells flagged
		/// earlier keep their formula text. Rotated text gets unlimited width so the format is not
		/// narrowed by the cell. Unwrapped text values are reduced to a single line.
		/// </summary>
		private void ApplyNumberFormat(LayoutTileCell cell, int availableTextWidth) {
			VariantValue value = cell.Value;
			Color textColor = Color.Empty;
			if (!cell.HasFormula) {
				if (value.IsError) {
					cell.TextFormat.Text = behaviour.GetErrorText(CellErrorFactory.GetErrorName(value.ErrorValue, DocumentModel.DataContext));
				} else {
					NumberFormat numberFormat;
					// In formula display the generic format replaces the cell's own number format.
					if (Sheet.ActiveView.ShowFormulas)
						numberFormat = NumberFormat.Generic;
					else
						numberFormat = DocumentModel.Cache.NumberFormatCache[cell.DisplayFormat.NumberFormatIndex];
					DevExpress.XtraSpreadsheet.Layout.Engine.FontInfoStringMeasurer measurer = new DevExpress.XtraSpreadsheet.Layout.Engine.FontInfoStringMeasurer(
						DocumentModel.FontCache.Measurer, cell.DisplayFormat.FontInfo);
					int availableWidth = 0;
					if (RotatedTextUtils.IsRotated(cell.DisplayFormat.Alignment.TextRotation))
						availableWidth = int.MaxValue;
					else
						availableWidth = availableTextWidth;
					NumberFormatParameters parameters = new NumberFormatParameters(measurer, availableWidth);
					NumberFormatResult result = numberFormat.Format(value, Sheet.DataContext, parameters, Sheet.ActiveView.ShowZeroValues, Sheet.ActiveView.ShowFormulas);
					cell.TextFormat.Text = result.Text;
					textColor = result.Color;
				}
			}
			// The font resolves the final colour, given the colour returned by the number format
			// or Color.Empty.
			cell.TextFormat.TextColor = cell.DisplayFormat.Font.GetTextColor(DocumentModel, textColor);
			if (cell.Value.IsText && !cell.DisplayFormat.Alignment.WrapText)
				cell.TextFormat.Text = DevExpress.XtraSpreadsheet.Layout.Engine.SingleLineTextHelper.GetText(cell.TextFormat.Text);
		}
		#endregion
		private void CreateLayoutCellFormat(LayoutTileCell cell, PrecalculatedFormattingKey formatKey) {
			formatBuilder.CreateLayoutCellFormat(cell, formatKey);
		}
		#endregion
		#region Applying drawing objects
		/// <summary>
		/// Hidden drawings are skipped; the rest are placed in the tiles they span.
		/// </summary>
		private void ApplyDrawingObjects() {
			foreach (IDrawingObject drawing in drawingObjects) {
				if (drawing.DrawingObject.Properties.Hidden)
					continue;
				ApplyDrawingObject(drawing);
			}
		}
		/// <summary>
		/// Converts the anchor to far and near layout positions, skips the drawing when they are
		/// inverted, computes its bounds relative to its first tile, and adds the box created by
		/// the subclass to every calculating tile it spans when one is returned.
		/// </summary>
		private void ApplyDrawingObject(IDrawingObject drawing) {
			AnchorData anchorData = drawing.DrawingObject.GetAnchorData();
			AnchorPoint from = anchorData.From;
			AnchorPoint to = anchorData.To;
			LayoutPosition topLeft = layout.GetFarLayoutPosition(from.Row, from.Col);
			LayoutPosition bottomRight = layout.GetNearLayoutPosition(to.Row, to.Col);
			if (topLeft.PositionX > bottomRight.PositionX || topLeft.PositionY > bottomRight.PositionY)
				return;
			RectangleF bounds = CalculateAnchorDataBounds(from, to, topLeft, bottomRight);
			IDrawingBox drawingBox = CreateDrawingBox(drawing, bounds);
			if (drawingBox != null)
				ApplyDrawingBox(drawingBox, topLeft, bottomRight);
		}
		/// <summary>
		/// Left and top are measured from the start of the top-left tile plus the converted start
		/// offset; width and height span the anchor cells minus the start offset plus the end
		/// offset. Example: 120 to the start column, start offset 10 and end offset 20 over a 300
		/// span give left 130 and width 310.
		/// </summary>
		private RectangleF CalculateAnchorDataBounds(AnchorPoint from, AnchorPoint to, LayoutPosition topLeft, LayoutPosition bottomRight) {
			float left = layout.GridColumns.GetOffset(new LayoutCoordinate(topLeft.PositionX.Tile, 0), topLeft.PositionX) + GetOffsetInLayoutUnits(from.ColOffset);
			float top = layout.GridRows.GetOffset(new LayoutCoordinate(topLeft.PositionY.Tile, 0), topLeft.PositionY) + GetOffsetInLayoutUnits(from.RowOffset);
			float width = layout.GridColumns.GetOffset(topLeft.PositionX, bottomRight.PositionX) - GetOffsetInLayoutUnits(from.ColOffset) + GetOffsetInLayoutUnits(to.ColOffset);
			float height = layout.GridRows.GetOffset(topLeft.PositionY, bottomRight.PositionY) - GetOffsetInLayoutUnits(from.RowOffset) + GetOffsetInLayoutUnits(to.RowOffset);
			RectangleF bounds = new RectangleF(left, top, width, height);
			Size offset = GetWebDrawingBoxOffset();
			bounds.Offset(offset.Width, offset.Height);
			return bounds;
		}
		/// <summary>
		/// Returns an empty size, so the offset applied to the bounds is zero.
		/// </summary>
		Size GetWebDrawingBoxOffset() {
			return Size.Empty;
		}
		/// <summary>
		/// Adds a reference to the box to every CalculatingFully tile in the span, with offsets
		/// equal to the negated extents of the tiles before it, which converts box coordinates into
		/// that tile's own. Example: the second tile column after a 640-wide tile gets -640.
		/// </summary>
		void ApplyDrawingBox(IDrawingBox box, LayoutPosition topLeft, LayoutPosition bottomRight) {
			int tileY = 0;
			for (int yTileIndex = topLeft.TileY; yTileIndex <= bottomRight.TileY; yTileIndex++) {
				int tileX = 0;
				for (int xTileIndex = topLeft.TileX; xTileIndex <= bottomRight.TileX; xTileIndex++) {
					LayoutTile tile = layout.GetTile(yTileIndex, xTileIndex);
					if (tile != null && tile.State == LayoutTileState.CalculatingFully)
						tile.DrawingBoxes.Add(new DrawingBoxReference(box, -tileX, -tileY));
					tileX += layout.GridColumns[xTileIndex].Extent;
				}
				tileY += layout.GridRows[yTileIndex].Extent;
			}
		}
		#endregion
		#region Applying comments
		/// <summary>
		/// Places every comment collected during expansion.
		/// </summary>
		void ApplyComments() {
			foreach (Comment comment in comments)
				ApplyComment(comment);
		}
		/// <summary>
		/// Sets the comment indicator when any collected comment refers to this position, stopping
		/// at the first match.
		/// </summary>
		void ApplyComments(CellPosition position, LayoutTileCell tileCell) {
			foreach (Comment comment in comments)
				if (comment.Reference.EqualsPosition(position)) {
					ApplyCommentIndicator(tileCell);
					return;
				}
		}
		void ApplyCommentIndicator(LayoutTileCell cell) {
			cell.HasCommentIndicator = true;
		}
		/// <summary>
		/// Lays out one comment whose reference cell has a layout position: computes the box
		/// bounds, the default location, and the end of the leader line relative to the reference
		/// tile, adds the box to every tile it or its line crosses, and marks the reference cell
		/// with an indicator.
		/// </summary>
		void ApplyComment(Comment comment) {
			LayoutPosition reference = layout.GetLayoutPosition(comment.Reference);
			if (reference.IsEmpty)
				return;
			int borderWidth = this.layout.LineThicknessTable[(XlBorderLineStyle)16];
			// Starts as an empty rectangle at the reference tile; CalculateCommentBounds widens it
			// to cover the tiles of the comment shape.
			Rectangle tileBounds = new Rectangle(reference.TileX, reference.TileY, 0, 0);
			Rectangle bounds = CalculateCommentBounds(comment.Shape.ClientData.Anchor, reference, borderWidth, ref tileBounds);
			Point defaultLocation = CalculateCommentDefaultLocation(comment, reference, borderWidth);
			Point endLinePoint = CalculateCommentLineEndPoint(reference, borderWidth);
			CommentBox box = new CommentBox(comment, bounds, defaultLocation, endLinePoint);
			ApplyCommentBox(box, reference, tileBounds);
			LayoutTile tile = layout.GetTile(reference);
			if (tile != null) {
				LayoutTileCell cell = tile.GetCellOrCreate(reference.TileCellY, reference.TileCellX);
				ApplyCommentIndicator(cell);
			}
		}
		/// <summary>
		/// Builds the implicit line equation a*x + b*y + c = 0 through the box's top-left corner
		/// and the line end point, in coordinates relative to the reference tile. It then visits
		/// tile rows from the reference tile down to the bottom bound with growing offsets, and
		/// from the row above it up to the top bound with negative offsets.
		/// </summary>
		private void ApplyCommentBox(CommentBox box, LayoutPosition referencePosition, Rectangle tileBounds) {
			Point startPoint = box.Bounds.Location;
			Point endPoint = box.EndLinePoint;
			int a = startPoint.Y - endPoint.Y;
			int b = endPoint.X - startPoint.X;
			int c = (((startPoint.X * endPoint.Y) - (endPoint.X * startPoint.Y)));
			int top = 0;
			int bottom = 0;
			for (int yTileIndex = referencePosition.TileY; yTileIndex <= tileBounds.Bottom; yTileIndex++) {
				int height = layout.GridRows[yTileIndex].Extent;
				bottom += height;
				ApplyCommentBox(box, referencePosition, tileBounds, yTileIndex, top, bottom, a, b, c);
				top += height;
			}
			top = 0;
			bottom = 0;
			for (int yTileIndex = referencePosition.TileY - 1; yTileIndex >= tileBounds.Top; yTileIndex--) {
				int height = layout.GridRows[yTileIndex].Extent;
				top -= height;
				ApplyCommentBox(box, referencePosition, tileBounds, yTileIndex, top, bottom, a, b, c);
				bottom -= height;
			}
		}
		/// <summary>
		/// Same walk across tile columns: rightward from the reference tile with growing offsets,
		/// then leftward with negative offsets.
		/// </summary>
		private void ApplyCommentBox(CommentBox box, LayoutPosition referencePosition, Rectangle tileBounds, int tileY, int top, int bottom, int a, int b, int c) {
			int left = 0;
			int right = 0;
			for (int tileX = referencePosition.TileX; tileX <= tileBounds.Right; tileX++) {
				int width = layout.GridColumns[tileX].Extent;
				right += width;
				AddCommentBox(box, tileY, tileX, left, top, right, bottom, a, b, c);
				left += width;
			}
			left = 0;
			right = 0;
			for (int tileX = referencePosition.TileX - 1; tileX >= tileBounds.Left; tileX--) {
				int width = layout.GridColumns[tileX].Extent;
				left -= width;
				AddCommentBox(box, tileY, tileX, left, top, right, bottom, a, b, c);
				right -= width;
			}
		}
		/// <summary>
		/// A calculating tile gets the box when the leader line crosses it or the box rectangle
		/// overlaps it; the negated left and top convert box coordinates into that tile's own.
		/// </summary>
		void AddCommentBox(CommentBox box, int tileY, int tileX, int left, int top, int right, int bottom, int a, int b, int c) {
			if (LineIntersectsTile(left, top, right, bottom, a, b, c) || box.Bounds.IntersectsWith(Rectangle.FromLTRB(left, top, right, bottom))) {
				LayoutTile tile = layout.GetTile(tileY, tileX);
				if (tile != null && tile.State == LayoutTileState.CalculatingFully)
					tile.CommentBoxes.Add(new CommentBoxReference(box, -left, -top));
			}
		}
		/// <summary>
		/// Sums the side signs of the four corners; a total of plus or minus 4 means all corners
		/// are strictly on one side of the line. Example: signs +1, +1, +1 and -1 sum to 2, so the
		/// line crosses the tile.
		/// </summary>
		bool LineIntersectsTile(int left, int top, int right, int bottom, int a, int b, int c) {
			int position = this.PointPosition(left, top, a, b, c);
			position += this.PointPosition(right, bottom, a, b, c);
			position += this.PointPosition(right, top, a, b, c);
			position += this.PointPosition(left, bottom, a, b, c);
			return (Math.Abs(position) < 4);
		}
		/// <summary>
		/// Sign of the line equation at the point: zero on the line, and plus or minus one on
		/// either side.
		/// </summary>
		int PointPosition(int x, int y, int a, int b, int c) {
			return Math.Sign(a * x + b * y + c);
		}
		/// <summary>
		/// Computes the comment box in coordinates relative to the reference tile and widens
		/// tileBounds to include the tiles holding the shape's first and last cells. The size is
		/// the grid span adjusted by the start and end offsets plus the border width.
		/// </summary>
		private Rectangle CalculateCommentBounds(VmlAnchorData anchor, LayoutPosition referencePosition, int borderWidth, ref Rectangle tileBounds) {
			LayoutPosition from = layout.GetFarLayoutPosition(anchor.From.Row, anchor.From.Col);
			LayoutPosition to = layout.GetNearLayoutPosition(anchor.To.Row, anchor.To.Col);
			int height = layout.GridRows.GetOffset(from.PositionY, to.PositionY);
			int width = layout.GridColumns.GetOffset(from.PositionX, to.PositionX);
			if (tileBounds.X > from.TileX) {
				tileBounds.Width += tileBounds.X - from.TileX;
				tileBounds.X = from.TileX;
			}
			if (tileBounds.Y > from.TileY) {
				tileBounds.Height += tileBounds.Y - from.TileY;
				tileBounds.Y = from.TileY;
			}
			if (tileBounds.Right < to.TileX)
				tileBounds.Width = to.TileX - tileBounds.X;
			if (tileBounds.Bottom < to.TileY)
				tileBounds.Height = to.TileY - tileBounds.Y;
			Point startPoint = GetTileOffset(from, referencePosition, anchor.From.RowOffset, anchor.From.ColOffset);
			width += -(int)GetOffsetInLayoutUnits(anchor.From.ColOffset) + (int)GetOffsetInLayoutUnits(anchor.To.ColOffset) + borderWidth;
			height += -(int)GetOffsetInLayoutUnits(anchor.From.RowOffset) + (int)GetOffsetInLayoutUnits(anchor.To.RowOffset) + borderWidth;
			return new Rectangle(startPoint.X, startPoint.Y, width, height);
		}
		/// <summary>
		/// Visible comments return Point.Empty; hidden ones get the anchor position that default
		/// offsets would give for the reference cell.
		/// </summary>
		private Point CalculateCommentDefaultLocation(Comment comment, LayoutPosition referencePosition, int borderWidth) {
			if (comment.Visible)
				return Point.Empty;
			CommentAnchorCalculator calc = new CommentAnchorCalculator(comment.Shape.ClientData.Anchor);
			calc.UseDefaultOffsets = true;
			calc.CalculateAnchorPoints(comment.Reference);
			LayoutPosition from = layout.GetFarLayoutPosition(new CellPosition(calc.From.Col, calc.From.Row));
			return GetTileOffset(from, referencePosition, calc.From.RowOffset, calc.From.ColOffset);
		}
		/// <summary>
		/// The leader line ends at the right edge of the reference cell, moved down by the border
		/// width.
		/// </summary>
		private Point CalculateCommentLineEndPoint(LayoutPosition reference, int borderWidth) {
			Point startPoint = GetTileOffset(reference, reference, 0, 0);
			startPoint.X += layout.GridColumns[reference.PositionX].Extent;
			startPoint.Y += borderWidth;
			return startPoint;
		}
		/// <summary>
		/// Position inside its own tile plus the converted offset, then shifted by whole tile
		/// extents so it is relative to the reference tile. Example: x 40 in tile 2 with the
		/// reference in tile 3 and tile 2 500 wide gives 40 - 500 = -460.
		/// </summary>
		Point GetTileOffset(LayoutPosition position, LayoutPosition referencePosition, float rowOffset, float columnOffset) {
			int x = layout.GridColumns[position.PositionX.Tile].GetExtent(0, position.PositionX.InTile - 1) + (int)GetOffsetInLayoutUnits(columnOffset);
			int y = layout.GridRows[position.PositionY.Tile].GetExtent(0, position.PositionY.InTile - 1) + (int)GetOffsetInLayoutUnits(rowOffset);
			for (int tileX = position.TileX; tileX < referencePosition.TileX; tileX++) {
				x -= layout.GridColumns[tileX].Extent;
			}
			for (int tileX = referencePosition.TileX; tileX < position.TileX; tileX++) {
				x += layout.GridColumns[tileX].Extent;
			}
			for (int tileY = position.TileY; tileY < referencePosition.TileY; tileY++) {
				y -= layout.GridRows[tileY].Extent;
			}
			for (int tileY = referencePosition.TileY; tileY < position.TileY; tileY++) {
				y += layout.GridRows[tileY].Extent;
			}
			return new Point(x, y);
		}
		/// <summary>
		/// Converts model units to document layout units through the workbook, then through the
		/// behaviour's unit conversion.
		/// </summary>
		float GetOffsetInLayoutUnits(float valueInModelUnits) {
			float valueInLayoutUnits = Sheet.Workbook.ToDocumentLayoutUnitConverter.ToLayoutUnits(valueInModelUnits);
			return behaviour.ConvertUnit(valueInLayoutUnits);
		}
		#endregion
		/// <summary>
		/// Only tiles that need full calculation get sparkline flags; every sparkline of every
		/// group is checked against the tile range.
		/// </summary>
		void ApplySparklines(LayoutTileCalculationInfo tileInfo) {
			if (tileInfo.RequiredState < LayoutTileState.CalculatingFully)
				return;
			foreach (SparklineGroup group in Sheet.SparklineGroups) {
				foreach (ModelSparkline sparkline in group.Sparklines) {
					CellPosition position = sparkline.Position;
					if (tileInfo.TileRange.ContainsCell(position.Column, position.Row))
						ApplySparkline(tileInfo, sparkline);
				}
			}
		}
		/// <summary>
		/// Maps the sparkline position to in-tile slots and skips it when either index is negative.
		/// </summary>
		void ApplySparkline(LayoutTileCalculationInfo tileInfo, ModelSparkline sparkline) {
			CellPosition position = sparkline.Position;
			int inTileRowIndex = layout.GridRows[tileInfo.TileY].GetItemIndex(position.Row);
			int inTileColumnIndex = layout.GridColumns[tileInfo.TileX].GetItemIndex(position.Column);
			if (inTileColumnIndex < 0 || inTileRowIndex < 0)
				return;
			LayoutTileCell cell = tileInfo.Tile.GetCellOrCreate(inTileRowIndex, inTileColumnIndex);
			cell.HasSparkline = true;
		}
		#region Finalization
		/// <summary>
		/// Turns CalculatingFully into Fully and CalculatingPartially into Partially, and clears
		/// the format key table of every tile in the total range. Keys are therefore only available
		/// during a calculation pass.
		/// </summary>
		private void MarkUpTilesAsCalculated() {
			for (int yTileIndex = layoutRange.TotalTopTileIndex; yTileIndex <= layoutRange.TotalBottomTileIndex; yTileIndex++)
				for (int xTileIndex = layoutRange.TotalLeftTileIndex; xTileIndex <= layoutRange.TotalRightTileIndex; xTileIndex++) {
					LayoutTile tile = layout.GetTile(yTileIndex, xTileIndex);
					if (tile != null) {
						if (tile.State == LayoutTileState.CalculatingFully)
							tile.State = LayoutTileState.Fully;
						else if (tile.State == LayoutTileState.CalculatingPartially)
							tile.State = LayoutTileState.Partially;
						tile.ClearFormatKeyTable();
					}
				}
		}
		/// <summary>
		/// Overridable last step: finalizes tile states, trims the layout cell format cache when it
		/// overflows, and rebuilds the shared empty cell.
		/// </summary>
		protected virtual void FinalizeCalculation() {
			MarkUpTilesAsCalculated();
			DocumentModel.LayoutCellFormatCache.CleanWhenOverflow();
			layout.EmptyCell = CreateEmptyCell();
		}
		/// <summary>
		/// Builds a cell with the builder's empty-cell format, an empty text format and a matching
		/// string format.
		/// </summary>
		private LayoutTileCell CreateEmptyCell() {
			LayoutTileCell emptyCell = new LayoutTileCell();
			emptyCell.DisplayFormat = FormatBuilder.GetEmptyCellFormat();
			emptyCell.TextFormat = new LayoutCellTextFormat();
			emptyCell.TextFormat.StringFormat = layout.TextBoundsCalculator.PrepareStringFormat(emptyCell);
			return emptyCell;
		}
		#endregion
		/// <summary>
		/// Subclass factory for the visual box of a drawing; returning null leaves the drawing out
		/// of the tiles.
		/// </summary>
		protected abstract IDrawingBox CreateDrawingBox(IDrawingObject drawing, RectangleF bounds);
	}
	#endregion
}
