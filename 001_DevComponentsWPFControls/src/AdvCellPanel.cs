/*
 * Lays out one row's cells side by side, with one child control per column definition of the
 * owning row. Setting ParentRow subscribes to the row's column collection: collection changes go
 * through UpdateCells, and width changes only remeasure. Subclasses create the controls in
 * CreateCell. GetCell maps a definition to the child at the same index, so children must stay in
 * definition order.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
	public abstract class AdvCellPanel : Panel
	{
		#region Constructor

		public AdvCellPanel()
			: base()
		{
			// Refreshes the cells once the panel loads; UpdateCells does nothing while there is no
			// row.
			this.Loaded += (b, c) => {
				UpdateCells();
			};
		}

		#endregion

		#region Events
		protected abstract AdvCellControl CreateCell(ColumnDefinition cellDefinition);
		#endregion

        #region Internal Implementation

        AdvRowControl _ParentRow;
        internal AdvRowControl ParentRow
		{
			get { return _ParentRow; }
			set
			{
				if (_ParentRow == value) return;
				// Detaches from the old row first so its column changes no longer rebuild or
				// remeasure this panel.
				if (_ParentRow != null)
				{
					_ParentRow.CellDefinitions.ColumnWidthChanged -= HandleColumnWidthChanged;
					_ParentRow.CellDefinitions.CollectionChanged -= HandleColumnsCollectionChanged;
				}
				_ParentRow = value;
				if (_ParentRow != null)
				{
					_ParentRow.CellDefinitions.ColumnWidthChanged += HandleColumnWidthChanged;
					_ParentRow.CellDefinitions.CollectionChanged += HandleColumnsCollectionChanged;
					UpdateCells();
				}
			}
		}

		protected virtual void HandleColumnWidthChanged(object sender, ColumnEventArgs e)
		{
			this.InvalidateMeasure();
		}

        void HandleColumnsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateCells();
        }

        protected virtual void UpdateCells()
		{
			if (ParentRow == null ||
				ParentRow.CellDefinitions == null)
				return;

			// A count mismatch discards all children and recreates them in definition order. Equal
			// counts keep the existing controls and pass each definition to the child at the same
			// index.
			if (Children.Count != ParentRow.CellDefinitions.Count)
			{
				Children.Clear();	
				foreach (ColumnDefinition cellDef in ParentRow.CellDefinitions)
				{
					AdvCellControl cellControl = CreateCell(cellDef);
					Children.Add(cellControl);	
				}
			}
			else
			{
				foreach (ColumnDefinition cellDef in ParentRow.CellDefinitions)
				{
					AdvCellControl cellControl = GetCell(cellDef);
					cellControl.UpdateDefinition(cellDef);
				}
			}
			this.InvalidateMeasure();
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			if (Children.Count == 0) return new Size(0, 0);

			double totalWidth = 0;
			double maxHeight = 0;

			bool hasCellWidthSet = true;
			double cellAvailableWidth = 0;
			// When the collection reports its widths as not set, every cell is offered the whole
			// available width instead of its column's PixelWidth.
			if (!ParentRow.CellDefinitions.AreWidthsSet)
			{
				cellAvailableWidth = availableSize.Width;
				hasCellWidthSet = false;
			}


			for (int i = 0; i < ParentRow.CellDefinitions.Count; i++)
			{
				ColumnDefinition cellDef = ParentRow.CellDefinitions[i];

                if (hasCellWidthSet)
					cellAvailableWidth = cellDef.PixelWidth;
				// A NaN pixel width becomes infinity, so the cell sizes to its content.
				if (double.IsNaN(cellAvailableWidth))
					cellAvailableWidth = double.PositiveInfinity;
				AdvCellControl cellControl = GetCell(cellDef);
				if (cellControl != null)
				{
					cellControl.Measure(new Size(cellAvailableWidth, availableSize.Height));
					totalWidth += cellControl.DesiredSize.Width;

					maxHeight = Math.Max(maxHeight, cellControl.DesiredSize.Height);
				}
			}

			return new Size(totalWidth, maxHeight);
		}
		
		protected override Size ArrangeOverride(Size finalSize)
		{
			if (ParentRow == null || Children.Count == 0)
				return finalSize;
			if (ParentRow.CellDefinitions == null)
				return finalSize;

		    AdvCellControl cellControl;
			double cellX = 0;
			foreach (ColumnDefinition cellDef in ParentRow.CellDefinitions)
			{
				cellControl = GetCell(cellDef);
				if (cellControl != null)
				{
					// Cells are placed left to right at their desired widths, all at the full row
					// height; desired widths of 50 and 80 put the second cell at x = 50.
					cellControl.Arrange(new Rect(cellX, 0, cellControl.DesiredSize.Width, finalSize.Height));
					cellX += cellControl.DesiredSize.Width;
				}
			}

            return finalSize;
		}

        internal AdvCellControl GetCell(ColumnDefinition cellDef)
		{
			if (Children.Count == 0)
				UpdateCells();
			// Uses the definition's index in ParentRow.CellDefinitions as the child index; an
			// empty panel is rebuilt first so there are children to index.
			return (AdvCellControl)Children[ParentRow.CellDefinitions.IndexOf(cellDef)];
		}
        #endregion
    }
}
