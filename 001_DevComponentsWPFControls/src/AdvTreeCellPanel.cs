/*
 * Measures a tree row's cells, narrowing the first cell by the row's horizontal offset from the
 * column headers and by the Grid columns to its left. That width comes from
 * GetFirstCellAvailableWidth and is cached in _firstCellWidth, where double.MinValue means not yet
 * computed. UpdateCells, a change to the first column's width, and a resize of the parent Grid
 * each reset the cache. Computing the width needs a parent Grid with a nonzero ActualWidth. The
 * same step clips sibling elements to the left in the same Grid row and can give the panel a
 * negative left margin.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

namespace DevComponents.WPF.Controls
{
	[DesignTimeVisible(false)]
	public class AdvTreeCellPanel: AdvCellPanel
	{
		#region Internal Implementation

		/// <summary>
		/// double.MinValue marks the cached width as stale; an infinite value is also recomputed on
		/// every measure.
		/// </summary>
		double _firstCellWidth = double.MinValue;
		protected override Size MeasureOverride(Size availableSize)
		{
			if (Children.Count == 0) return new Size(0,0);

			if (_firstCellWidth == double.MinValue || double.IsInfinity(_firstCellWidth))
				_firstCellWidth = GetFirstCellAvailableWidth();
			// A value still at MinValue means there is no parent Grid or it is not sized yet, so
			// the panel asks for no space for now.
			if (_firstCellWidth == double.MinValue) return new Size();

			double totalWidth = 0;
			double maxHeight = 0;			
            for (int i = 0; i < ParentRow.CellDefinitions.Count; i++)
            {
                ColumnDefinition cellDef = ParentRow.CellDefinitions[i];
                double cellAvailableWidth;

                if (i == 0)
                    cellAvailableWidth = _firstCellWidth;
                else
                {
                    cellAvailableWidth = cellDef.PixelWidth;
                    if (double.IsNaN(cellAvailableWidth))
                        cellAvailableWidth = double.PositiveInfinity;
                }
                
                AdvCellControl cellControl = GetCell(cellDef);
                cellControl.Measure(new Size(cellAvailableWidth, availableSize.Height));
                totalWidth += cellControl.DesiredSize.Width;

                maxHeight = Math.Max(maxHeight, cellControl.DesiredSize.Height);
            }

			return new Size(totalWidth, maxHeight);
		}

		protected override void HandleColumnWidthChanged(object sender, ColumnEventArgs e)
		{
			base.HandleColumnWidthChanged(sender, e);
			// A null column or a change to the first column makes the cached width stale; other
			// columns only need the remeasure done by the base class.
			if (e.Column == null ||
				e.Column.IndexInParent == 0)
				_firstCellWidth = double.MinValue;
		}

		protected override void UpdateCells()
		{
			_firstCellWidth = double.MinValue;
			base.UpdateCells();
		}

		protected override AdvCellControl CreateCell(ColumnDefinition cellDefinition)
		{
			// The row is cast to AdvTreeNode, so this panel's parent row must be one.
			return new AdvTreeCell((AdvTreeNode)ParentRow, cellDefinition);
		}

		private double GetFirstCellAvailableWidth()
		{
			Grid parentGrid = this.Parent as Grid;
			if (parentGrid == null) return _firstCellWidth;
			// An unsized Grid defers the computation; HandleParentGridSizeChanged resets the cache
			// and remeasures once the Grid has a size.
			if (parentGrid.ActualWidth == 0)
			{
				parentGrid.SizeChanged += HandleParentGridSizeChanged;
				return _firstCellWidth;		 
			}

			double columnHeaderMargin = 0;
			AdvTreeNode row = (AdvTreeNode)ParentRow;
			ColumnsPresenter columnsHeaderPresenter = row.GetPresenterForColumns();
			if (columnsHeaderPresenter != null)
			{
				// columnHeaderMargin is the row's horizontal offset relative to the column headers
				// plus the tree's horizontal scroll offset.
				columnHeaderMargin = ParentRow.TranslatePoint(new Point(), columnsHeaderPresenter).X;
			}

			if (row.ParentTree.ScrollViewer != null)
				columnHeaderMargin+= row.ParentTree.ScrollViewer.HorizontalOffset;

			double siblingsWidths = 0;

			int rowIndex = Grid.GetRow(this);
			int cellIndex= Grid.GetColumn(this);
			for (int i = 0; i < cellIndex; i++)
			{
				System.Windows.Controls.ColumnDefinition sibling = parentGrid.ColumnDefinitions[i];
				siblingsWidths += sibling.ActualWidth;
			}

		    double firstCellWidth;
            ColumnDefinition firstCell = ParentRow.CellDefinitions[0];
            double width = firstCell.PixelWidth;
            // An Auto first column in a collection without set widths has no fixed pixel width, so
            // it is handled as NaN.
            if (firstCell.Width.IsAuto && !firstCell.ParentCollection.AreWidthsSet)
                width = double.NaN;
            if (!double.IsNaN(width))
            {
                AdvCellControl firstCellControl = GetCell(ParentRow.CellDefinitions[0]);
                double finalCellWidth = width - columnHeaderMargin - firstCellControl.Padding.Right - firstCellControl.Margin.Right;

                foreach (FrameworkElement elem in parentGrid.Children)
                {
                    if (elem.Visibility != Visibility.Collapsed && Grid.GetRow(elem) == rowIndex &&
                        Grid.GetColumnSpan(elem) <= 1 && elem != this)
                    {
                        int pos = Grid.GetColumn(elem);
                        if (pos < cellIndex)
                        {
                            // Siblings to the left are clipped where they reach past
                            // finalCellWidth. With finalCellWidth 100, siblings totalling 120, and
                            // a sibling column at offset 60 and width 60, that sibling is clipped
                            // to 100 - 60 - its left margin = 40.
                            if (finalCellWidth > siblingsWidths)
                            {
                                elem.ClearValue(Grid.ClipProperty);
                                continue;
                            }
                            else
                            {
                                System.Windows.Controls.ColumnDefinition cdef = parentGrid.ColumnDefinitions[pos];
                                if ((cdef.Offset + cdef.ActualWidth) < finalCellWidth)
                                {
                                    elem.ClearValue(Grid.ClipProperty);
                                    continue;
                                }

                                double clipWidth = Math.Max(0, finalCellWidth - cdef.Offset - elem.Margin.Left);
                                elem.Clip = new RectangleGeometry() { Rect = new Rect(0, 0, clipWidth, elem.RenderSize.Height) };
                            }
                        }
                    }
                }
                // A 200 px column with 40 px of header offset and 30 px of siblings leaves 130 px
                // for the first cell.
                firstCellWidth = width - columnHeaderMargin - siblingsWidths;
            }
            else
            {
                if (firstCell.Width.IsAuto)
                {
                    AdvCellControl firstCellControl = GetCell(firstCell);
                    firstCellControl.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    // An Auto column measures the cell without limits and adds the header offset
                    // and sibling widths to its desired width.
                    firstCellWidth = firstCellControl.DesiredSize.Width + columnHeaderMargin + siblingsWidths;
                }
                else
                    firstCellWidth = double.PositiveInfinity;
            }

			// A negative result shifts the panel left by that amount through its margin and offers
			// the cell zero width; -20 gives a left margin of -20.
			if (firstCellWidth < 0)
			{
				Margin = new Thickness(firstCellWidth, 0, 0, 0);
				firstCellWidth = 0;
			}
			else
				ClearValue(MarginProperty);

			return firstCellWidth;
		}

		private void HandleParentGridSizeChanged(object sender, SizeChangedEventArgs e)
		{
			Grid parentGrid = ((Grid)sender);
			// The handler detaches itself, so only the first resize triggers the recomputation.
			parentGrid.SizeChanged -= HandleParentGridSizeChanged;

			_firstCellWidth = double.MinValue;
			this.InvalidateMeasure();
		}
		#endregion
    }
}
