namespace DevComponents.WPF.Controls
{
	using System;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	/// <summary>
	/// Represents a single cell within a row in the tree table.
	/// </summary>
	[TemplateVisualState(Name = "Highlighted", GroupName = "HighlightedStates")]
	[TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Unfocused", GroupName = "FocusStates")]
	[TemplateVisualState(Name = "Unselected", GroupName = "SelectedStates")]
	[TemplateVisualState(Name = "Editing", GroupName = "EditStates")]
	[TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "NotEditing", GroupName = "EditStates")]
	[TemplateVisualState(Name = "NotHighlighted", GroupName = "HighlightedStates")]
	[TemplateVisualState(Name = "Focused", GroupName = "FocusStates")]
	[TemplateVisualState(Name = "Selected", GroupName = "SelectedStates")]
	[DesignTimeVisible(false)]
	public class AdvTreeCell : AdvCellControl
	{
		#region Static Properties

		public static readonly ComponentResourceKey PaddingKey;
		public static readonly ComponentResourceKey ForegroundKey;
		public static readonly ComponentResourceKey SelectionBoxBorderStyleKey;
		public static readonly ComponentResourceKey SelectionBoxBorderBrushKey;
		public static readonly ComponentResourceKey SelectionBoxBackgroundKey;
		public static readonly ComponentResourceKey HighlightBoxBorderStyleKey;
		public static readonly ComponentResourceKey HighlightBoxBorderBrushKey;
		public static readonly ComponentResourceKey HighlightBoxBackgroundKey;
		public static readonly ComponentResourceKey InactiveSelectionBoxBackgroundKey;
		public static readonly ComponentResourceKey InactiveSelectionBoxBorderBrushKey;
		public static readonly ComponentResourceKey EditingBorderStyleKey;
		public static readonly ComponentResourceKey DefaultEditorSelectionBrushKey;
		public static readonly ComponentResourceKey DefaultEditTemplateKey;

		#endregion

		#region Static Constructor

		/// <summary>Initializes the <see cref="AdvTreeCell"/> type.</summary>
		static AdvTreeCell()
		{
			PaddingKey                        = new ComponentResourceKey(typeof(AdvTreeCell), "PaddingKey");
			ForegroundKey                     = new ComponentResourceKey(typeof(AdvTreeCell), "ForegroundKey");
			SelectionBoxBorderStyleKey        = new ComponentResourceKey(typeof(AdvTreeCell), "SelectionBoxBorderStyleKey");
			SelectionBoxBorderBrushKey        = new ComponentResourceKey(typeof(AdvTreeCell), "SelectionBoxBorderBrushKey");
			// This key's string is "SelectionBackgroundKey", not the field name, so resources must
			// use that string to match.
			SelectionBoxBackgroundKey         = new ComponentResourceKey(typeof(AdvTreeCell), "SelectionBackgroundKey");
			HighlightBoxBorderStyleKey        = new ComponentResourceKey(typeof(AdvTreeCell), "HighlightBoxBorderStyleKey");
			HighlightBoxBorderBrushKey        = new ComponentResourceKey(typeof(AdvTreeCell), "HighlightBoxBorderBrushKey");
			HighlightBoxBackgroundKey         = new ComponentResourceKey(typeof(AdvTreeCell), "HighlightBoxBackgroundKey");
			InactiveSelectionBoxBackgroundKey = new ComponentResourceKey(typeof(AdvTreeCell), "InactiveSelectionBoxBackgroundKey");
			InactiveSelectionBoxBorderBrushKey= new ComponentResourceKey(typeof(AdvTreeCell), "InactiveSelectionBoxBorderBrushKey");
			EditingBorderStyleKey             = new ComponentResourceKey(typeof(AdvTreeCell), "EditingBorderStyleKey");
			DefaultEditorSelectionBrushKey    = new ComponentResourceKey(typeof(AdvTreeCell), "DefaultEditorSelectionBrushKey");
			DefaultEditTemplateKey            = new ComponentResourceKey(typeof(AdvTreeCell), "DefaultEditTemplateKey");

			// This makes the default style lookup use the AdvTreeCell theme style instead of the
			// base class style.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(AdvTreeCell), new FrameworkPropertyMetadata(typeof(AdvTreeCell)));
		}

		#endregion

		#region Constructor

		/// <summary>Initializes a new instance of the <see cref="AdvTreeCell"/> class.</summary>
		public AdvTreeCell()
		{
		}

		/// <summary>Initializes a new instance of the <see cref="AdvTreeCell"/> class.</summary>
		/// <param name="parent">The parent <see cref="AdvTreeNode"/> that owns this <see cref="AdvTreeCell"/>.</param>
		/// <param name="definition">The column definition that defines the content and state of the cell.</param>
		public AdvTreeCell(AdvTreeNode parent, ColumnDefinition definition) : base(parent, definition)
		{
			// A cell can take focus only while the parent node's CellSelect is true, and this
			// follows later changes to it.
			this.Bind(FocusableProperty, parent, "CellSelect");
		}

		#endregion

		/// <summary>Gets the parent row <see cref="AdvTreeRow"/> that owns this cell. Is the same as ParentNode.</summary>
		public AdvTreeNode ParentNode
		{
			// This is null when the parent row is not an AdvTreeNode, and the members below that
			// use it would then throw.
			get { return ParentRow as AdvTreeNode; }
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// While editing, every key goes to the base handling so the editor receives Return as
			// well.
			if (IsEditing)
			{
				base.OnKeyDown(e);
				return;
			}

			// Return toggles expansion only in single selection mode, on a node with children that
			// the user may collapse. In every other case the base handling runs.
			if (e.Key == Key.Return && ParentRow.ParentTable.SelectionMode == SelectionMode.Single &&
			    ParentNode.HasItems && ParentNode.CanUserCollapse)
			{
				ParentNode.IsExpanded = !ParentNode.IsExpanded;
				e.Handled = true;
			}
			else
			{
				base.OnKeyDown(e);
			}
		}
		#region AdvCellControl Overrides

		/// <summary>When implemented in a derived class, determines whether the cell can be selected. This is useful when you need conditional selection based on a certain rule.</summary>
		protected override bool IsSelectableInternal
		{
			get
			{
				// A cell is selectable only when the node allows cell selection, the node is
				// selectable, and the cell itself is selectable.
				bool result = ParentNode.CellSelect;
				result     &= ParentNode.IsSelectable;
				result     &= IsSelectable;

				return result;
			}
		}

		#endregion
	}
}
