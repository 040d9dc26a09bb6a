using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Threading;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Represents a node within an AdvTree control which may contain child nodes.
    /// </summary>
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "FullSelectionBox", GroupName = "SelectionBoxStates")]
    [TemplateVisualState(Name = "ContainedSelectionBox", GroupName = "SelectionBoxStates")]
    [TemplateVisualState(Name = "NoSelectionBox", GroupName = "SelectionBoxStates")]
    [TemplateVisualState(Name = "CellSelect", GroupName = "SelectionBoxStates")]
    [TemplateVisualState(Name = "NotHighlighted", GroupName = "HighlightStates")]
    [TemplateVisualState(Name = "Highlighted", GroupName = "HighlightStates")]
    [TemplateVisualState(Name = "Unselected", GroupName = "SelectedStates")]
    [TemplateVisualState(Name = "Selected", GroupName = "SelectedStates")]
    [TemplateVisualState(Name = "HasCells", GroupName = "HasCellsStates")]
    [TemplateVisualState(Name = "NoCells", GroupName = "HasCellsStates")]
    [TemplatePart(Name = "HeaderPresenter", Type = typeof(ContentPresenter))]
    [TemplatePart(Name = "CellPanel", Type = typeof(AdvTreeCellPanel))]
    [TemplatePart(Name = "ItemsHost", Type = typeof(ItemsPresenter))]
    [TemplateVisualState(Name = "HasItems", GroupName = "HasItemsStates")]
    [TemplateVisualState(Name = "NoItems", GroupName = "HasItemsStates")]
    [TemplateVisualState(Name = "Focused", GroupName = "FocusStates")]
    [TemplateVisualState(Name = "Unfocused", GroupName = "FocusStates")]
    [TemplatePart(Name = "HighlightBorder", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "SelectionBorder", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "CheckBox", Type = typeof(CheckBox))]
    [TemplateVisualState(Name = "Checked", GroupName = "CheckedStates")]
    [TemplateVisualState(Name = "Unchecked", GroupName = "CheckedStates")]
    [TemplateVisualState(Name = "Indeterminant", GroupName = "CheckedStates")]
    [TemplatePart(Name = "Expander", Type = typeof(ToggleButton))]
    [DesignTimeVisible(false)]
    [TemplatePart(Name = "Image", Type = typeof(Image))]
    [TemplateVisualState(Name = "HasColumns", GroupName = "ColumnStates")]
    [TemplateVisualState(Name = "NoColumns", GroupName = "ColumnStates")]
    public class AdvTreeNode : AdvRowControl, IProvideStackingSize, IColumnsHost
    {

        #region Constructor

        /// <summary>
        /// Create a new instance of the <see cref="T:DevComponents.WPF.Controls.AdvTreeNode"/> class.
        /// </summary>
        public AdvTreeNode()
        {
            
        }

        static AdvTreeNode()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AdvTreeNode), new FrameworkPropertyMetadata(typeof(AdvTreeNode)));
        }

        #endregion

        #region Static variables

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.Padding" /> resource key.
        /// </summary>
        public static readonly ComponentResourceKey PaddingKey = new ComponentResourceKey(typeof(AdvTreeNode), "PaddingKey");

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.Foreground" /> resource key.
        /// </summary>
        public static readonly ComponentResourceKey ForegroundKey = new ComponentResourceKey(typeof(AdvTreeNode), "ForegroundKey");

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTree.VerticalRootLineStroke" /> resource key.
        /// </summary>
        public static readonly ComponentResourceKey VerticalRootLineStrokeKey = new ComponentResourceKey(typeof(AdvTreeNode), "VerticalRootLineStrokeKey");

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTree.HorizontalRootLineStroke" /> resource key.
        /// </summary>
        public static readonly ComponentResourceKey HorizontalRootLineStrokeKey = new ComponentResourceKey(typeof(AdvTreeNode), "HorizontalRootLineStrokeKey");

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.ContainedSelectionBoxBorderStyleKey" /> style resource key.
        /// </summary>
        public static readonly ComponentResourceKey ContainedSelectionBoxBorderStyleKey = new ComponentResourceKey(typeof(AdvTreeNode), "ContainedSelectionBoxBorderStyleKey");

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.ContainedHighlightBoxBorderStyleKey" /> style resource key.
        /// </summary>
        public static readonly ComponentResourceKey ContainedHighlightBoxBorderStyleKey = new ComponentResourceKey(typeof(AdvTreeNode), "ContainedHighlightBoxBorderStyleKey");

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.ContainedSelectionBoxBorderBrushKey" /> resource key.
        /// </summary>
        public static readonly ComponentResourceKey ContainedSelectionBoxBorderBrushKey = new ComponentResourceKey(typeof(AdvTreeNode), "ContainedSelectionBoxBorderBrushKey");

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.ContainedSelectionBoxBackgroundKey" /> resource key.
        /// </summary>
        public static readonly ComponentResourceKey ContainedSelectionBoxBackgroundKey = new ComponentResourceKey(typeof(AdvTreeNode), "ContainedSelectionBoxBackgroundKey");

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.ContainedHighlightBoxBorderBrushKey" /> resource key.
        /// </summary>
        public static readonly ComponentResourceKey ContainedHighlightBoxBorderBrushKey = new ComponentResourceKey(typeof(AdvTreeNode), "ContainedHighlightBoxBorderBrushKey");

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.ContainedHighlightBoxBackgroundKey" /> resource key.
        /// </summary>
        public static readonly ComponentResourceKey ContainedHighlightBoxBackgroundKey = new ComponentResourceKey(typeof(AdvTreeNode), "ContainedHighlightBoxBackgroundKey");

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.FullSelectionBoxBorderStyleKey" /> style resource key.
        /// </summary>
        public static readonly ComponentResourceKey FullSelectionBoxBorderStyleKey = new ComponentResourceKey(typeof(AdvTreeNode), "FullSelectionBoxBorderStyleKey");

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.FullHighlightBoxBorderStyleKey" /> style resource key.
        /// </summary>
        public static readonly ComponentResourceKey FullHighlightBoxBorderStyleKey = new ComponentResourceKey(typeof(AdvTreeNode), "FullHighlightBoxBorderStyleKey");

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.FullSelectionBoxBorderBrushKey" /> resource key.
        /// </summary>
        public static readonly ComponentResourceKey FullSelectionBoxBorderBrushKey = new ComponentResourceKey(typeof(AdvTreeNode), "FullSelectionBoxBorderBrushKey");

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.FullHighlightBoxBorderBrushKey" /> resource key.
        /// </summary>
        public static readonly ComponentResourceKey FullHighlightBoxBorderBrushKey = new ComponentResourceKey(typeof(AdvTreeNode), "FullHighlightBoxBorderBrushKey");

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.FullSelectionBoxBackgroundKey" /> resource key.
        /// </summary>
        public static readonly ComponentResourceKey FullSelectionBoxBackgroundKey = new ComponentResourceKey(typeof(AdvTreeNode), "FullSelectionBackgroundKey");

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.FullHighlightBoxBackgroundKey" /> resource key.
        /// </summary>
        public static readonly ComponentResourceKey FullHighlightBoxBackgroundKey = new ComponentResourceKey(typeof(AdvTreeNode), "FullHighlightBoxBackgroundKey");

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.InactiveSelectionBoxBorderBrushKey" /> resource key.
        /// </summary>
        public static readonly ComponentResourceKey InactiveSelectionBoxBorderBrushKey = new ComponentResourceKey(typeof(AdvTreeNode), "InactiveSelectionBoxBorderBrushKey");

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.InactiveSelectionBoxBackgroundKey" /> resource key.
        /// </summary>
        public static readonly ComponentResourceKey InactiveSelectionBoxBackgroundKey = new ComponentResourceKey(typeof(AdvTreeNode), "InactiveSelectionBoxBackgroundKey");

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.PlusMinusExpanderToggleButtonStyleKey" /> style resource key.
        /// </summary>
        public static readonly ComponentResourceKey PlusMinusExpanderToggleButtonStyleKey = new ComponentResourceKey(typeof(AdvTreeNode), "PlusMinusExpanderToggleButtonStyleKey");

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.TriangleExpanderToggleButtonStyleKey" /> style resource key.
        /// </summary>
        public static readonly ComponentResourceKey TriangleExpanderToggleButtonStyleKey = new ComponentResourceKey(typeof(AdvTreeNode), "TriangleExpanderToggleButtonStyleKey");

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.PlusMinusExpanderToggleButtonBackgroundKey" /> resource key.
        /// </summary>
        public static readonly ComponentResourceKey PlusMinusExpanderToggleButtonBackgroundKey = new ComponentResourceKey(typeof(AdvTreeNode), "PlusMinusExpanderToggleButtonBackgroundKey");

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.EditingBorderStyleKey" /> style resource key.
        /// </summary>
        public static readonly ComponentResourceKey EditingBorderStyleKey = new ComponentResourceKey(typeof(AdvTreeNode), "EditingBorderStyleKey");

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.DefaultEditorSelectionBrushKey" /> resource key.
        /// </summary>
        public static readonly ComponentResourceKey DefaultEditorSelectionBrushKey = new ComponentResourceKey(typeof(AdvTreeNode), "DefaultEditorSelectionBrushKey");

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.DefaultEditTemplateKey" /> resource key.
        /// </summary>
        public static readonly ComponentResourceKey DefaultEditTemplateKey = new ComponentResourceKey(typeof(AdvTreeNode), "DefaultEditTemplateKey");

        #endregion

        #region Fields

        FrameworkElement _Highlights;
        Image _Image;
        internal CheckBox _CheckBoxInstance;
        ContentPresenter _HeaderPresenter;
        IContentEditor _ContentEditor;

        #endregion

        /// <summary>
        /// Gets the expander button if the node has children.
        /// </summary>
        protected internal ToggleButton Expander { get; private set; }

        /// <summary>
        /// Gets the parent <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.Tree" /> of the node.
        /// </summary>
        public AdvTree ParentTree
        {
            get { return (AdvTree)base.ParentTable; }
        }


        /// <summary>
        /// Gets/Sets a reference to the ColumnsPresenter owned by the AdvTree that started the process of building the expanded subnodes.
        /// </summary>
        public ColumnsPresenter ColumnsPresenter { get; private set; }

        /// <summary>
        /// Gets the parent <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.ParentNode" /> of the node.
        /// </summary>
        public AdvTreeNode ParentNode { get; internal set; }

        /// <summary>
        /// Gets/Sets whether the node is in edit mode.
        /// </summary>
        public override bool IsEditing
        {
            get
            {
                return base.IsEditing;
            }
            internal set
            {
                // Edit state propagates up every ancestor, so a parent reports IsEditing while any
                // descendant edits. Ending the edit clears the flag on the whole chain as well.
                base.IsEditing = value;
                if (ParentNode != null)
                    ParentNode.IsEditing = value;
            }
        }

        #region Properties

        /// <summary>
        /// Gets the node immediately before this node.
        /// </summary>
        public AdvTreeNode PreviousSibling
        {
            get
            {
                // The siblings of top-level nodes come from the tree itself. An index of -1, when
                // the node is not in its parent, gives null for the previous sibling.
                ItemsControl parent = this.ParentNode ?? (ItemsControl)this.ParentTree;
                int index = parent.ItemContainerGenerator.IndexFromContainer(this);
                index--;

                return (index >= 0) ? (AdvTreeNode)parent.ItemContainerGenerator.ContainerFromIndex(index) : null;
            }
        }

        /// <summary>
        /// Gets the node immediately after this node.
        /// </summary>
        public AdvTreeNode NextSibling
        {
            get
            {
                ItemsControl parent = this.ParentNode ?? (ItemsControl)this.ParentTree;
                int index = parent.ItemContainerGenerator.IndexFromContainer(this);
                index++;

                return (index < parent.Items.Count) ? (AdvTreeNode)parent.ItemContainerGenerator.ContainerFromIndex(index) : null;
            }
        }

        /// <summary>
        /// Gets the sequentially previous node that then has all nodes expanded all the way up to the parent tree. 
        /// This can be used to navigate to the previous node in order that it shows in the tree or table.
        /// </summary>
        public AdvTreeNode PreviousNode
        {
            get
            {
                // The index is a flat row index over the visible order, so the previous node may
                // be a parent or the last visible descendant of the previous sibling.
                int rowIndex = this.ParentTree.IndexOf(this);
                rowIndex--;
                return (rowIndex >= 0) ? this.ParentTree.GetNodeAt(rowIndex, true) : null;
            }
        }

        /// <summary>
        /// Gets the sequentially next node that then has all nodes expanded all the way up to the parent tree. 
        /// This can be used to navigate to the next node in order that it shows in the tree or table.
        /// </summary>
        public AdvTreeNode NextNode
        {
            get
            {
                int rowIndex = this.ParentTree.IndexOf(this);
                rowIndex++;
                return (rowIndex < this.ParentTree.NodeCount) ? this.ParentTree.GetNodeAt(rowIndex, true) : null;
            }
        }

        /// <summary>
        /// Gets all the existing <see cref="DevComponents.WPF.Controls.AdvTreeNode">descendent AdvTreeNode's</see>
        /// </summary>
        public IEnumerable<AdvRowControl> ExistingRows
        {
            get
            {
                if (this.HasItems && this.IsExpanded)
                {
                    // Rows are walked depth first in visual order. Nested expanded nodes
                    // contribute only the descendants that share this node's columns.
                    foreach (AdvTreeNode descendentNode in this.ItemsHost.Children.OfType<AdvTreeNode>())
                    {
                        yield return descendentNode;
                        if(descendentNode.HasItems && descendentNode.IsExpanded)
                        {
                            foreach (AdvTreeNode childOfDescendentNode in descendentNode.EnumerateNodesForColumns(this.ColumnDefinitions))
                                yield return childOfDescendentNode;
                        }
                    }
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Identifies the Collapsed routed event
        /// </summary>
        public static readonly RoutedEvent CollapsedEvent = EventManager.RegisterRoutedEvent("Collapsed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvTreeNode));
        /// <summary>
        /// Identifies the Expanded routed event
        /// </summary>
        public static readonly RoutedEvent ExpandedEvent = EventManager.RegisterRoutedEvent("Expanded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvTreeNode));
        /// <summary>
        /// Identifies the Checked routed event
        /// </summary>
        public static readonly RoutedEvent CheckedEvent = EventManager.RegisterRoutedEvent("Checked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvTreeNode));
        /// <summary>
        /// Identifies the Unchecked routed event
        /// </summary>
        public static readonly RoutedEvent UncheckedEvent = EventManager.RegisterRoutedEvent("Unchecked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvTreeNode));

        /// <summary>
        /// Occurs when the node is collapsed.
        /// </summary>
        public event RoutedEventHandler Collapsed
        {
            add { AddHandler(CollapsedEvent, value); }
            remove { RemoveHandler(CollapsedEvent, value); }
        }

        /// <summary>
        /// Occurs when the node is expanded.
        /// </summary>
        public event RoutedEventHandler Expanded
        {
            add { AddHandler(ExpandedEvent, value); }
            remove { RemoveHandler(ExpandedEvent, value); }
        }

        /// <summary>
        /// Occurs when the check box for the node is checked.
        /// </summary>
        public event RoutedEventHandler Checked
        {
            add { AddHandler(CheckedEvent, value); }
            remove { RemoveHandler(CheckedEvent, value); }
        }

        /// <summary>
        /// Occurs when the check box for the node is unchecked.
        /// </summary>
        public event RoutedEventHandler Unchecked
        {
            add { AddHandler(UncheckedEvent, value); }
            remove { RemoveHandler(UncheckedEvent, value); }
        }

        #endregion

        #region Dependency properties

        IRootLineAdorner _Adorner;
        /// <summary>
        /// Gets/Sets the RootLineAdorner for this node.
        /// </summary>
        protected internal IRootLineAdorner RootLineAdorner
        {
            get { return _Adorner; }
            protected set { _Adorner = value; }
        }

        /// <summary>
        /// Identifies the AlternationCount dependency property.
        /// </summary>
        public static readonly DependencyProperty AlternationCountProperty =
            AdvTree.AlternationCountProperty.AddOwner(typeof(AdvTreeNode));

        /// <summary>
        /// Gets or sets the number of alternative item styles that are applied to the items in an ItemsControl.
        /// </summary>
        [
        Category("Appearance"),
        Description("Gets or sets the number of alternative item styles that are applied to the items in an ItemsControl.")
        ]
        public int AlternationCount
        {
            get { return (int)GetValue(AlternationCountProperty); }
            set { SetValue(AlternationCountProperty, value); }
        }

        /// <summary>
        /// Identifies the AlternationIndex dependency property.
        /// </summary>
        public static readonly DependencyProperty AlternationIndexProperty =
            DependencyProperty.Register("AlternationIndex", typeof(int), typeof(AdvRowControl));

        /// <summary>
        /// Gets the index number of the item that corresponds to the alternative item style that is being applied.
        /// </summary>
        [
        Browsable(false),
        ReadOnly(true),
        Category("Appearance"),
        Description("Gets index number of the item that corresponds to the alternative item style that is being applied.")
        ]
        public int AlternationIndex
        {
            get { return (int)GetValue(AlternationIndexProperty); }
            set { SetValue(AlternationIndexProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.BeginEditTriggerMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BeginEditTriggerModeProperty =
            AdvCellControl.BeginEditTriggerModeProperty.AddOwner(typeof(AdvTreeNode));

        /// <summary>
        /// Gets/Sets whether node can be edited on mouse click, focus or by other action.
        /// Default value inherits the behavior defined on the parent AdvTree.
        /// </summary>
        [
        Category("ValueEdit"),
        Description("Gets/Sets whether node can be edited on mouse click, focus or by other action.")
        ]
        public BeginEditTriggerMode BeginEditTriggerMode
        {
            get { return (BeginEditTriggerMode)GetValue(BeginEditTriggerModeProperty); }
            set { SetValue(BeginEditTriggerModeProperty, value); }
        }

        /// <summary>
        /// Identifies the CanUserCollapse dependency property.
        /// </summary>
        public static readonly DependencyProperty CanUserCollapseProperty =
            DependencyProperty.Register("CanUserCollapse", typeof(bool), typeof(AdvTreeNode), new UIPropertyMetadata(true));

        /// <summary>
        /// Gets or sets whether end-user can expand/collapse the Node.
        /// </summary>
        [DefaultValue(true), Category("Behavior"), Description("Specifies whether end-user can expand/collapse the Node.")]
        public bool CanUserCollapse
        {
            get { return (bool)GetValue(CanUserCollapseProperty); }
            set { SetValue(CanUserCollapseProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.CellSelect"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CellSelectProperty =
            AdvTree.CellSelectProperty.AddOwner(typeof(AdvTreeNode));

        /// <summary>
        /// Specifies whether cells within the tree are selectable when SelectionMode is set to One. This property
        /// is by default bound to the parent tree instance.
        /// </summary>
        [Description("Specifies whether cells within the tree are selectable when SelectionMode is set to One. This property is by default bound to the parent tree instance.")]
        public bool CellSelect
        {
            get { return (bool)GetValue(CellSelectProperty); }
            set { SetValue(CellSelectProperty, value); }
        }

        /// <summary>
        /// Identifies the CheckBox dependency property.
        /// </summary>
        public static readonly DependencyProperty CheckBoxProperty =
            DependencyProperty.Register("CheckBox", typeof(AdvTreeNodeCheckBoxType), typeof(AdvTreeNode),
                new UIPropertyMetadata(AdvTreeNodeCheckBoxType.None,
                    delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
                    {
                        ((AdvTreeNode)s).HandleCheckBoxChanged((AdvTreeNodeCheckBoxType)e.NewValue);
                    }));

        /// <summary>
        /// Gets or sets the check box style desired for node. Value of this property can be set using the Cells collection of the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.ParentNode"/> or the ParentTree.
        /// </summary>
        [
        DefaultValue(AdvTreeNodeCheckBoxType.None),
        Category("Appearance"),
        Description("Gets or sets the check box style desired for node. Value of this property can be set using the Cells collection of the ParentNode or the ParentTree.")
        ]
        public AdvTreeNodeCheckBoxType CheckBox
        {
            get { return (AdvTreeNodeCheckBoxType)GetValue(CheckBoxProperty); }
            set { SetValue(CheckBoxProperty, value); }
        }

        /// <summary>
        /// Identifies the ColumnDefinitions dependency property.
        /// </summary>
        public static readonly DependencyProperty ColumnDefinitionsProperty = DependencyProperty.Register("ColumnDefinitions", typeof(ColumnDefinitionCollection), typeof(AdvTreeNode), new PropertyMetadata(delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            ((AdvTreeNode)s).HandleColumnDefinitionsChanged(((ColumnDefinitionCollection)e.OldValue), ((ColumnDefinitionCollection)e.NewValue));
        }));

        /// <summary>
        /// Gets or sets the columns used to layout the children of this node.
        /// </summary>
        [
        Category("Behavior"),
        Description("Gets or sets the columns used to layout the children of this node."),
        ]
        public ColumnDefinitionCollection ColumnDefinitions
        {
            get { return (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); }
            set { SetValue(ColumnDefinitionsProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.EditTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EditTemplateProperty =
            AdvCellControl.EditTemplateProperty.AddOwner(typeof(AdvTreeNode));

        /// <summary>
        /// Gets/Sets the control template to be used when node is in edit mode. Base edit mode will place a text box on-top
        /// of the cell and the EditTemplate provides library of controls that can be used instead of the default text editor.
        /// By default the template bound to the parent tree is used resulting in the editor default to <see cref="F:DevComponents.WPF.Controls.AdvTreeNode.DefaultEditTemplateKey"/> 
        /// display a slider control.
        /// </summary>
        [
        Category("ValueEdit"),
        Description("Gets/Sets the control template to be used when node is in edit mode.")
        ]
        public ControlTemplate EditTemplate
        {
            get { return (ControlTemplate)GetValue(EditTemplateProperty); }
            set { SetValue(EditTemplateProperty, value); }
        }

        /// <summary>
        /// Identifies the ExpanderButtonStyle dependency property.
        /// <seealso cref="F:DevComponents.WPF.Controls.AdvTreeNode.TriangleExpanderToggleButtonStyleKey"/>, 
        /// <seealso cref="F:DevComponents.WPF.Controls.AdvTreeNode.PlusMinusExpanderToggleButtonStyleKey"/>
        /// </summary>
        public static readonly DependencyProperty ExpanderButtonStyleProperty =
            DependencyProperty.Register("ExpanderButtonStyle", typeof(Style), typeof(AdvRowControl), new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the <see cref="T:System.Windows.Style" /> that is applied to the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.Expander" /> expand/collapse toggle button template
        /// </summary>
        [
        Category("Appearance"),
        Description("Gets or sets the Style that is applied to the expander/collapse toggle button."),
        ]
        public Style ExpanderButtonStyle
        {
            get { return (Style)GetValue(ExpanderButtonStyleProperty); }
            set { SetValue(ExpanderButtonStyleProperty, value); }
        }

        /// <summary>
        /// Identifies the ExpanderButtonType dependency property.
        /// </summary>
        public static readonly DependencyProperty ExpanderButtonTypeProperty =
            DependencyProperty.Register("ExpanderButtonType", typeof(AdvTreeNodeExpanderButtonType), typeof(AdvTreeNode), new UIPropertyMetadata(AdvTreeNodeExpanderButtonType.Triangle,
                delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
                {
                    ((AdvTreeNode)s).HandleExpanderButtonTypeChanged((AdvTreeNodeExpanderButtonType)e.OldValue, (AdvTreeNodeExpanderButtonType)e.NewValue);
                }));

        /// <summary>
        /// Gets/Sets the expanded/collapsed button representation to use. <see cref="F:DevComponents.WPF.Controls.AdvTreeNode.TriangleExpanderToggleButtonStyleKey"/>, 
        /// <see cref="F:DevComponents.WPF.Controls.AdvTreeNode.PlusMinusExpanderToggleButtonStyleKey"/>
        /// </summary>
        [
        Category("Behavior"),
        Description("Gets/Sets the expanded/collapsed button representation to use.")
        ]
        public AdvTreeNodeExpanderButtonType ExpanderButtonType
        {
            get { return (AdvTreeNodeExpanderButtonType)GetValue(ExpanderButtonTypeProperty); }
            set { SetValue(ExpanderButtonTypeProperty, value); }
        }

        /// <summary>
        /// Identifies the HierarchyLevel dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey HierarchyLevelPropertyKey =
            DependencyProperty.RegisterReadOnly("HierarchyLevel", typeof(int), typeof(AdvTreeNode), new PropertyMetadata(0));
        /// <summary>
        /// Identifies the HierarchyLevel dependency property.
        /// </summary>
        public static readonly DependencyProperty HierarchyLevelProperty = HierarchyLevelPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets tree structure level represented by the node.
        /// </summary>
        [
        Category("Tree"),
        Description("Gets tree structure level represented by the node.")
        ]
        public int HierarchyLevel
        {
            get { return (int)GetValue(HierarchyLevelProperty); }
            internal set { SetValue(HierarchyLevelPropertyKey, value); }
        }

        /// <summary>
        /// Identifies the HeaderHeight dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey HeaderHeightPropertyKey =
            DependencyProperty.RegisterReadOnly("HeaderHeight", typeof(double), typeof(AdvTreeNode),
                new PropertyMetadata(double.NaN));

        /// <summary>
        /// Identifies the HeaderHeight dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderHeightProperty = HeaderHeightPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets value of the HeaderHeight property.
        /// </summary>
        public double HeaderHeight
        {
            get { return (double)GetValue(HeaderHeightProperty); }
            private set { SetValue(HeaderHeightPropertyKey, value); }
        }

        /// <summary>
        /// Identifies the ImageSource dependency property.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(AdvTreeNode),
        new UIPropertyMetadata(null,
                    delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
                    {
                        ((AdvTreeNode)s).HandleImageSourceChanged((ImageSource)e.NewValue);
                    }));

        /// <summary>
        /// Gets/Sets the image displayed within the node.
        /// </summary>
        [
        Category("Appearance"),
        Description("Gets/Sets the image displayed within the node.")
        ]
        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        /// <summary>
        /// Identifies the Indent dependency property.
        /// </summary>
        public static readonly DependencyProperty IndentProperty =
            DependencyProperty.Register("Indent", typeof(double), typeof(AdvTreeNode), new UIPropertyMetadata(double.NaN));

        /// <summary>
        /// Gets/Sets the indent size of the node. Default value of double.NaN results in the indent being automatically calculated. Primarily used to align the image and text with
        /// the ColumnHeader text when defining ColumnDefinitions. This value is what the column will return for the Indent property.
        /// </summary>
        public double Indent
        {
            get { return (double)GetValue(IndentProperty); }
            set { SetValue(IndentProperty, value); }
        }

        /// <summary>
        /// Identifies the InheritsColumns dependency property.
        /// </summary>
        public static readonly DependencyProperty InheritsColumnsProperty =
            DependencyProperty.Register("InheritsColumns", typeof(AdvTreeNodeInheritsColumnsMode), typeof(AdvTreeNode),
        new PropertyMetadata(AdvTreeNodeInheritsColumnsMode.IfColumnDataPresent));

        /// <summary>
        /// Gets/Sets the inherits columns mode. This property determines whether this node should use columns from the parent or grand-parent.
        /// If either AlwaysThenIfEmptyUsesAncestor or IfColumnDataPresent is set, the node will look to parent nodes to see if the node has cells defined.
        /// If the child nodes have columns and no cell heads are visible, no column definitions will be shown.
        /// Default value is IfColumnDataPresent.
        /// </summary>
        [
        Category("Tree"),
        Description("Gets/Sets the inherits columns mode."),
        DefaultValue(AdvTreeNodeInheritsColumnsMode.IfColumnDataPresent)
        ]
        public AdvTreeNodeInheritsColumnsMode InheritsColumns
        {
            get { return (AdvTreeNodeInheritsColumnsMode)GetValue(InheritsColumnsProperty); }
            set { SetValue(InheritsColumnsProperty, value); }
        }

        /// <summary>
        /// Identifies the IsChecked dependency property.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool?), typeof(AdvTreeNode),
                new UIPropertyMetadata(false,
                    delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
                    {
                        ((AdvTreeNode)s).HandleIsCheckedChanged((bool?)e.NewValue);
                    }));

        /// <summary>
        /// Gets/Sets whether the node is checked.
        /// </summary>
        [
        Category("Appearance"),
        Description("Gets/Sets whether the node is checked.")
        ]
        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="P:DevComponents.WPF.Controls.AdvTreeNode.IsEditable" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty =
            AdvCellControl.IsEditableProperty.AddOwner(typeof(AdvTreeNode));

        /// <summary>
        /// Gets/Sets whether the node is editable. Node is only editable when no columns are defined for the node.
        /// </summary>
        [Category("Appearance"), Description("Gets/Sets whether the node is editable.")]
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        /// <summary>
        /// Identifies the IsExpanded dependency property.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(AdvTreeNode),
                new UIPropertyMetadata(false,
                    delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
                    {
                        ((AdvTreeNode)s).HandleIsExpandedChanged((bool)e.NewValue);
                    }));

        /// <summary>
        /// Gets/Sets whether node is expanded to reveal the child nodes.
        /// </summary>
        [
        Category("Behavior"),
        Description("Gets/Sets whether node is expanded to reveal the child nodes.")
        ]
        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        /// <summary>
        /// Identifies the ShowRootLines dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowRootLinesProperty =
            DependencyProperty.Register("ShowRootLines", typeof(bool), typeof(AdvTreeNode),
                new PropertyMetadata(false,
                    delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
                    {
                        ((AdvTreeNode)s).HandleShowRootLinesChanged((bool)e.NewValue);
                    }));

        /// <summary>
        /// Gets or sets whether the AdvTree displays the lines that connect this node and its child nodes.
        /// Default value is inherited from parent node or parent tree if no node is available. When set overrides parent
        /// settings.
        /// </summary>
        public bool ShowRootLines
        {
            get { return (bool)GetValue(ShowRootLinesProperty); }
            set { SetValue(ShowRootLinesProperty, value); }
        }

        #endregion

        #region Base class override and event processing

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Expander = GetTemplateChild("Expander") as ToggleButton;
            if (Expander == null)
                Expander = this.GetFirstDescendent<ToggleButton>();
            _HeaderPresenter = GetTemplateChild("HeaderPresenter") as ContentPresenter;
            if (ImageSource != null)
                HandleImageSourceChanged(ImageSource);
            AdvTreeNodeCheckBoxType checkBoxType = CheckBox;
            if (checkBoxType != AdvTreeNodeCheckBoxType.None)
                HandleCheckBoxChanged(checkBoxType);
            _Highlights = GetTemplateChild("Highlights") as FrameworkElement;

            if (ExpanderButtonStyleProperty.IsUnsetValue(this))
                HandleExpanderButtonTypeChanged(ExpanderButtonType, ExpanderButtonType);
            // The CellSelect and ShowRootLines values bind to the tree only when they are not set
            // locally, so a local value overrides the tree.
            if(CellSelectProperty.IsUnsetValue(this))
                this.Bind(CellSelectProperty, this.ParentTree, "CellSelect");
            if (ShowRootLinesProperty.IsUnsetValue(this))
                this.Bind(ShowRootLinesProperty, this.ParentTree, "ShowRootLines");
            // Presenter and cell setup run after the template parts are resolved, because both
            // depend on GetTemplateChild.
            SetupRootLineAdorner();

            SetupColumnsPresenter();
            UpdateCellDefinitions();
            GoToState();
        }

        /// <summary>
        /// When implemented in a derived class, measures the size in layout required for child elements and determines 
        /// a size for the <see cref="T:System.Windows.FrameworkElement" />-derived class.
        /// </summary>
        /// <param name="constraint">An upper limit <see cref="T:System.Windows.Size" /> that should not be exceeded.</param>
        /// <returns>
        /// The <see cref="T:System.Windows.Size" /> that represents the desired size of the element.
        /// </returns>
        protected override Size MeasureOverride(Size constraint)
        {
            Size desiredSize = base.MeasureOverride(constraint);

            double headerHeight = desiredSize.Height;

            // When expanded, the measured size includes the child nodes. Subtracting the items
            // host height leaves the height of the header row alone.
            if (this.IsExpanded && this.ItemsHost != null && this.ItemsHost.DesiredSize.Height > 0)
                headerHeight -= this.ItemsHost.DesiredSize.Height;

            double currHeaderHeight = this.HeaderHeight;
            // Re-measure the header only on first measure or when the height moves by more than
            // 0.4 units. A constrained pass smaller than the recorded height must not shrink it.
            // For example, a recorded 22 and a new 22.3 keep 22, while 24 under a constraint of 30
            // replaces it.
            if (double.IsNaN(currHeaderHeight) || (Math.Abs(currHeaderHeight - headerHeight) > 0.4 && constraint.Height >= currHeaderHeight))
            {
                this.HeaderHeight = headerHeight;
            }

            // Automatic indent applies only while Indent is NaN, and it is set only once, because
            // after this it is no longer NaN. Below level 1, the left padding is added to the
            // expander width. For example, an expander of 16 with Padding.Left 4 gives 20 at level
            // 2 and 16 at level 1.
            if (double.IsNaN(this.Indent) && this.Expander != null && this.Expander.DesiredSize.Width > 0)
            {
                double eDesiredWidth = this.Expander.DesiredSize.Width;

                if (this.HierarchyLevel > 1)
                    eDesiredWidth += this.Padding.Left;
                this.Indent = eDesiredWidth;
            }

            return desiredSize;
        }

        #region Event handling

        /// <summary>
        /// Called when the <see cref="P:System.Windows.FrameworkElement.Loaded" /> event occurs on this <see cref="T:System.Windows.FrameworkElement" /> instance.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();
            SetupSelectionBox();
            SetupColumnsPresenter();
        }

        /// <summary>
        /// Invoked when an unhandled <see cref="E:System.Windows.UIElement.SizeChanged" /> routed event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="sizeInfo">Details of the old and new size involved in the change.</param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            if (HasItems && IsExpanded)
            {
                ColumnDefinitionCollection cellDefinitions = this.ColumnDefinitions;
                if (cellDefinitions != null && !cellDefinitions.AreWidthsSet)
                    EnsureInitialColumnWidths();
            }
        }

        /// <summary>
        /// Prepares the specified element to display the specified item.
        /// </summary>
        /// <param name="element">Element used to display the specified item.</param>
        /// <param name="item">Specified item to display.</param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            AdvTreeNode node = element as AdvTreeNode;
            if (node != null)
            {
                node.ParentNode = this;
                // Each child gets its parent and its tree before its level, and its level is one
                // deeper than this node's.
                node.ParentTable = ParentTree;
                node.HierarchyLevel = HierarchyLevel + 1;
            }
        }

        /// <summary>
        /// When overridden in a derived class, determines whether the specified item is (or is eligible to be) its own container.
        /// </summary>
        /// <param name="item">The item to check.</param>
        /// <returns>
        /// true if the item is (or is eligible to be) its own container; otherwise, false.
        /// </returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is AdvTreeNode);
        }

        /// <summary>
        /// When overridden in a derived class, creates or identifies the element that is used to display the given item.
        /// </summary>
        /// <returns>
        /// The element that is used to display the given item.
        /// </returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new AdvTreeNode();
        }

        /// <summary>
        /// Called before the <see cref="E:System.Windows.UIElement.MouseLeftButtonDown" /> event
        ///             occurs.
        /// </summary>
        /// <param name="e">The data for the event.</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (IsEditing || this.IsCellEditing)
                return;

            base.OnMouseLeftButtonDown(e);

            if (e.Handled)
                return;

            // Clicks while the node or one of its cells is editing are ignored entirely, so the
            // click cannot start a second edit.
            if (IsEditableInternal && ContentEditor.CanBeginEdit(e, this.BeginEditTriggerMode, this.IsSelected))
            {
                e.Handled = true;
                BeginEdit();
            }
            
        }

        /// <summary>
        /// Invoked when an unhandled <see cref="E:System.Windows.Controls.Control.MouseDoubleClick"/> routed event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            if (IsEditing || this.IsCellEditing)
                return;

            base.OnMouseDoubleClick(e);

            if (IsEditableInternal && ContentEditor.CanBeginEdit(e, this.BeginEditTriggerMode, this.IsSelected))
            {
                e.Handled = true;
                BeginEdit();
            }
            else if (CanUserCollapse)
            {
                Panel itemsHost = this.ItemsHost;

                // A double click inside the child area must not toggle this node. The double click
                // event also bubbles up from the children.
                if (ParentTree.DoubleClickExpandsNode && HasItems && !(itemsHost != null && itemsHost.IsMouseOver))
                {
                    bool canExpand = true;
                    // Expansion is suppressed while any cell of this node is editing, so an
                    // in-place cell edit is not hidden.
                    if (this.CellDefinitions != null)
                    {
                        foreach (AdvCellControl cell in this.Cells)
                        {
                            if (cell.IsEditing)
                            {
                                canExpand = false;
                                break;
                            }
                        }
                    }

                    if (canExpand)
                    {
                        IsExpanded = !IsExpanded;
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Override to handle the <see cref="System.Windows.Controls.ItemsControl.ItemsChanged"/> event.
        /// </summary>
        /// <param name="e">An object that contains the event data.</param>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            GoToHasItemsState();

            // The tree is notified only after the template is applied. Items added during
            // construction are not reported.
            if (ParentTree != null && _IsTemplateApplied)
                ParentTree.NotifyItemsChanged(this, e);
        }

        /// <summary>
        /// Called before the GotFocus event occurs.
        /// </summary>
        /// <param name="e">The data for the event.</param>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);

            // Focus selects the row only in Single mode, and only when there are no cells or cell
            // selection is off. With cell selection, the cell takes the selection.
            if (IsSelectable && this.ParentTree.SelectionMode == SelectionMode.Single)
            {
                if (CellDefinitions == null || !this.ParentTree.CellSelect)
                    IsSelected = true;
            }
        }

        /// <summary>
        /// Called before the <b>UIElement.KeyDown</b> event occurs.
        /// </summary>
        /// <param name="e">The data for the event.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (IsEditing)
                OnKeyDownEditing(e);
            else
                OnKeyDownNotEditing(e);

            if (!e.Handled)
                base.OnKeyDown(e);
        }

        /// <summary>
        /// Invoked when an unhandled PreviewTextInput attached event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e">The TextCompositionEventArgs that contains the event data.</param>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            if (!IsEditing)
            {
                // Whitespace-only text never starts an edit. The typed text becomes the editor's
                // initial value, and marking the event handled keeps it from also reaching other
                // handlers.
                e.Handled = IsEditableInternal && !string.IsNullOrWhiteSpace(e.Text) && ContentEditor.CanBeginEdit(e, this.BeginEditTriggerMode, IsSelected);
                if (e.Handled)
                    BeginEdit(e.Text);
            }
        }

        #endregion

        #region keyboard/Mouse handling

        protected internal override bool AreCellsSelectable
        {
            get
            {
                return IsSelectable && CellSelect && CellDefinitions != null && CellDefinitions.Count > 0;
            }
        }

        protected override void NavigateTo(NavigationDirection navigatingDirection)
        {
            if(!AreCellsSelectable || CheckBox == AdvTreeNodeCheckBoxType.None || _CheckBoxInstance == null)
            {
                base.NavigateTo(navigatingDirection);
                return;
            }

            if(navigatingDirection == NavigationDirection.Right)
            {
                _CheckBoxInstance.Focus();
                // Clearing the current column marks the check box, not a cell, as the focused
                // position. NavigateTo and NavigateLeft test for this null.
                CellDefinitions.CurrentColumn = null;
                return;
            }
            else if(navigatingDirection == NavigationDirection.Left)
            {
                // With no current column, the index starts past the end, so Left is handed to the
                // base navigation. Only a current column at index 0 moves focus back onto the
                // check box.
                int currentColumnIndex = CellDefinitions.Count;
                if(CellDefinitions.CurrentColumn != null)
                    currentColumnIndex = CellDefinitions.IndexOf(CellDefinitions.CurrentColumn);
                if(currentColumnIndex == 0)
                {
                    _CheckBoxInstance.Focus();
                    CellDefinitions.CurrentColumn = null;
                    return;
                }
                base.NavigateTo(navigatingDirection);
                return;
            }

            // Up and Down navigation lands on the check box when no cell is current, so focus is
            // kept on the same logical position.
            if (CellDefinitions.CurrentColumn == null)
            {
                _CheckBoxInstance.Focus();
                return;
            }
            base.NavigateTo(navigatingDirection);
        }

        protected internal override bool NavigateLeft(bool tabbing = false)
        {
            if (AreCellsSelectable && CheckBox != AdvTreeNodeCheckBoxType.None && _CheckBoxInstance != null)
            {
                // Left from the check box leaves this row and moves to the previous row's Left
                // target. It returns false when there is no row above, so the caller can handle
                // the boundary.
                if(_CheckBoxInstance.IsFocused)
                {
                    AdvTreeNode previousRow = (AdvTreeNode)this.ParentTable.GetNextRowForKeyboardNavigation(this, NavigationDirection.Up, tabbing);
                    if (previousRow != null)
                    {
                        previousRow.NavigateTo(NavigationDirection.Left);
                        return true;
                    }
                    else
                        return false;
                }
                else
                {
                    // A null current column here is treated as column 0, so Left moves onto the
                    // check box.
                    int currentColumnIndex = CellDefinitions.CurrentColumn != null ? CellDefinitions.IndexOf(CellDefinitions.CurrentColumn) : 0;
                    if (currentColumnIndex == 0)
                    {
                        _CheckBoxInstance.Focus();
                        CellDefinitions.CurrentColumn = null;
                        return true;
                    }
                }
            }
            return base.NavigateLeft(tabbing);
        }

        #endregion

        #endregion

        protected internal override ColumnsPresenter GetPresenterForColumns()
        {
            ColumnsPresenter cp = null;
            AdvTreeNode n = this;
            // The assignment inside the condition walks up the ancestors. It stops at the first
            // one that owns a columns presenter, and falls back to the tree's presenter. The
            // result is null only when no ancestor and no tree has one.
            while (cp == null && (n = n.ParentNode) != null)
                cp = n.ColumnsPresenter;
            if (cp == null && this.ParentTree != null)
                cp = this.ParentTree.ColumnsPresenter;
            return cp;
        }

        #region Events

        protected virtual IRootLineAdorner CreateRootLineAdorner()
        {
            return new RootLineAdorner(this);
        }

        /// <summary>
        /// Raises the Expanded event.
        /// </summary>
        protected void OnExpanded()
        {
            RoutedEventArgs e = new RoutedEventArgs(AdvTreeNode.ExpandedEvent, this);
            this.RaiseEvent(e);
        }
        /// <summary>
        /// Raises the Collapsed event.
        /// </summary>
        protected void OnCollapsed()
        {
            RoutedEventArgs e = new RoutedEventArgs(AdvTreeNode.CollapsedEvent, this);
            this.RaiseEvent(e);
        }
        /// <summary>
        /// Raises the Checked event.
        /// </summary>
        protected void OnChecked()
        {            
            RoutedEventArgs e = new RoutedEventArgs(AdvTreeNode.CheckedEvent, this);
            this.RaiseEvent(e);
        }
        /// <summary>
        /// Raises the Unchecked event.
        /// </summary>
        protected void OnUnchecked()
        {
            RoutedEventArgs e = new RoutedEventArgs(AdvTreeNode.UncheckedEvent, this);
            this.RaiseEvent(e);            
        }

        #endregion

        #region Default template editor

        protected virtual IContentEditor CreateContentEditor()
        {
            return new ContentEditor(HeaderedItemsControl.HeaderProperty, this, this._HeaderPresenter, this.EditTemplate);
        }

        #endregion

        /// <summary>
        /// Instructs the node and any child nodes to sort by the indicated column.
        /// </summary>
        /// <param name="path">Path value used to gather the sort value.</param>
        /// <param name="direction">Direction to sort.</param>
        public virtual void SortByColumn(string path, ListSortDirection direction)
        {
            if (path == null)
                return;

            // This is materialized with ToList because adding sort descriptions can regenerate
            // containers while ExistingRows is lazily walking the items host.
            foreach (AdvTreeNode rowControls in this.ExistingRows.OfType<AdvTreeNode>().ToList())
            {
                // Only descendants that share this node's cell layout and define no columns of
                // their own are sorted. Nodes with their own ColumnDefinitions sort independently.
                if (rowControls.HasItems && rowControls.CellDefinitions == this.CellDefinitions && rowControls.ColumnDefinitions == null)
                    rowControls.AddSortDescription(path, direction);
            }

            if (ShouldSortItemsByColumn())
                AddSortDescription(path, direction);

            // The columns presenter keeps the newest sort first. It is capped at six entries by
            // dropping the oldest. The same cap applies in AddSortDescription, so the node's items
            // and the presenter hold the same history.
            this.ColumnsPresenter.SortDescriptions.Insert(0, new SortDescription(path, direction));

            if (this.ColumnsPresenter.SortDescriptions.Count > 6)
                this.ColumnsPresenter.SortDescriptions.RemoveAt(this.ColumnsPresenter.SortDescriptions.Count - 1);
        }

        internal void AddSortDescription(string path, ListSortDirection direction)
        {
            if (this.HasItems)
            {
                SortDescriptionCollection sds = this.Items.SortDescriptions;
                SortDescription sd = new SortDescription(path, direction);
                // Inserting at index 0 makes the latest column the primary sort. Earlier columns
                // stay as tie-breakers, up to six in total.
                sds.Insert(0, sd);
                if (sds.Count > 6)
                    sds.RemoveAt(sds.Count - 1);
            }
        }

        public IEnumerable<AdvTreeNode> GetChildNodes(bool includeDescendents, bool includeUnRealized)
        {
            if (includeUnRealized)
            {
                // The virtualizing panel can enumerate containers that are not in its visual
                // children. Other panels yield only their realized children.
                HierarchicalVirtualizingStackPanel theHost = this.ItemsHost as HierarchicalVirtualizingStackPanel;
                if (theHost != null)
                {
                    foreach (AdvTreeNode childNode in theHost.EnumerateContainers().OfType<AdvTreeNode>())
                    {
                        yield return childNode;
                        if (includeDescendents && childNode.IsExpanded)
                        {
                            foreach (AdvTreeNode descendentNode in childNode.GetChildNodes(true, true))
                                yield return descendentNode;
                        }
                    }
                }
                else if (this.ItemsHost != null)
                {
                    foreach (AdvTreeNode childNode in this.ItemsHost.Children.Cast<UIElement>())
                    {
                        yield return childNode;
                        if (childNode.IsExpanded && includeDescendents)
                        {
                            foreach (AdvTreeNode childOfDescendentNode in childNode.GetChildNodes(true, true))
                                yield return childOfDescendentNode;
                        }
                    }
                }
            }
            else
            {
                if (this.ItemsHost != null)
                {
                    foreach (AdvTreeNode childNode in this.ItemsHost.Children.Cast<UIElement>())
                    {
                        yield return childNode;
                        if (childNode.IsExpanded && includeDescendents)
                        {
                            foreach (AdvTreeNode childOfDescendentNode in childNode.GetChildNodes(true, false))
                                yield return childOfDescendentNode;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enters edit mode and optionally sets value to which edit should be initialized.
        /// </summary>
        /// <param name="initialValue">Optional initial value for edit.</param>
        public void BeginEdit(object initialValue = null)
        {
            // Editing needs a header presenter from the template, and it does not re-enter while
            // an edit is already active.
            if (!IsEditable || _HeaderPresenter == null || IsEditing)
                return;

            _ContentEditor = CreateContentEditor();
            // The editor can end itself, for example on lost focus. This handler resets the state,
            // and focus returns to the node only if it is still selected.
            _ContentEditor.EditEnded += delegate(object s, EventArgs args)
            {
                _ContentEditor = null;
                IsEditing = false;
                GoToEditingState();

                if (IsSelected)
                    this.Focus();
            };
            _ContentEditor.BeginEdit(initialValue);
            GoToEditingState();

            // IsEditing is set after the editor starts, so ancestors are flagged only once editing
            // has begun.
            IsEditing = true;
        }

        /// <summary>
        /// Ends edit mode.
        /// </summary>
        /// <param name="commit">Determins whether editor should apply changes to the data value or not.</param>
        public void EndEdit(bool commit)
        {
            // This is a no-op when no edit is in progress. The EditEnded handler may also run
            // during EndEdit, so the fields are reset again here.
            if (_ContentEditor != null)
            {
                _ContentEditor.EndEdit(commit);
                _ContentEditor = null;

                IsEditing = false;
            }
        }

        /// <summary>
        /// Expands all nodes as well as the nodes descendent to the level specified.
        /// </summary>
        /// <param name="level">Number of levels to expand. Use zero for all levels.</param>
        public void ExpandToLevel(int level = 0)
        {
            // A level of zero means unlimited depth. Otherwise, nodes deeper than the level are
            // left untouched, and a node at exactly the level expands but does not recurse.
            if (!HasItems || (HierarchyLevel > level && level > 0))
                return;

            IsExpanded = true;

            if (this.HierarchyLevel == level)
                return;

            // A host panel is prepared on demand so that children of a node never shown still get
            // containers to expand.
            HierarchicalVirtualizingStackPanel panel = this.ItemsHost as HierarchicalVirtualizingStackPanel;
            if (panel == null)
                panel = (HierarchicalVirtualizingStackPanel)ItemsControlExtensions.PrepareItemsHost(this);

            if (panel != null)
            {
                // The list is a snapshot, because expanding children changes the panel's container
                // set during enumeration.
                foreach (AdvTreeNode node in panel.EnumerateContainers().OfType<AdvTreeNode>().ToList())
                {
                    node.ExpandToLevel(level);
                }
            }
        }

        /// <summary>
        /// Collapses all descendent nodes.
        /// </summary>
        /// <param name="deep">Indicates whether all descendent nodes should also be collapsed.</param>
        /// <remarks>Use this method instead of setting IsExpanded to false since it will allow the
        /// tree to clear all records for the collapsed nodes so the desired layout is shown when expanded again.</remarks>
        public void Collapse(bool deep)
        {
            if (!HasItems)
                return;
            // Children are collapsed first so the tree panel can clear the whole expanded
            // subtree's records in one call.
            if (deep)
            {
                // Need to collapse the nodes first
                if (this.ItemsHost != null)
                    foreach (AdvTreeNode node in this.ItemsHost.Children)
                        node.Collapse(true);

                VirtualizingTreePanel panel = ParentTree.TreePanel;
                if (panel != null)
                    panel.ClearExpandedRecordFor(Item, true);
            }
            
            IsExpanded = false;
        }

        #region Temp

        internal double GetHeaderHeight()
        {
            // The highlight element's size is preferred. Without that element, the node's own
            // desired height is used minus the children, and NaN means not yet measured.
            if (this._Highlights != null)
            {
                if (this._Highlights.ActualHeight > 0)
                    return this._Highlights.ActualHeight;
                if (this._Highlights.DesiredSize.Height > 0)
                    return this._Highlights.DesiredSize.Height;
            }
            else
            {
                if (this.DesiredSize.Height > 0)
                {
                    double height = this.DesiredSize.Height;

                    // When expanded the measured size includes the child nodes, so their height is removed.
                    
                    if (this.HasItems && this.IsExpanded)
                    {
                        if (ItemsHost.DesiredSize.Height > 0)
                            height -= ItemsHost.DesiredSize.Height;
                    }
                    return height;
                }
            }
            return double.NaN;
        }

        internal void PrepareContainerForItem(AdvTreeNode container, object item)
        {
            this.PrepareContainerForItemOverride(container, item);
        }

        internal void ClearContainerForItem(AdvTreeNode container)
        {
            this.ClearContainerForItemOverride(container, container.Item);
        }

        internal FrameworkElement SelectionBoxContainer
        {
            get { return _Highlights; }
        }

        internal void InvalidateSelectionBoxState()
        {
            GoToSelectionBoxState();
            if (!HasItems)
                return;
            Panel panel = ItemsHost;
            if (panel == null)
                return;

            foreach (AdvTreeNode node in panel.Children.OfType<AdvTreeNode>())
            {
                node.InvalidateSelectionBoxState();
            }
        }

        #endregion

        internal void UpdateCellDefinitions()
        {
            if (this.ParentTree == null)
                return;

            ColumnDefinitionCollection cellDefinitions = null;

            if (this.InheritsColumns != AdvTreeNodeInheritsColumnsMode.Never)
            {
                // Get parent cell definitions for merge
                AdvTreeNode n = this.ParentNode;
                // The nearest ancestor with ColumnDefinitions provides the cell layout. The tree's
                // definitions are the final fallback.
                while (cellDefinitions == null && n != null)
                {
                    cellDefinitions = n.ColumnDefinitions;
                    n = n.ParentNode;
                }

                if (cellDefinitions == null)
                    cellDefinitions = this.ParentTree.ColumnDefinitions;

                // In IfColumnDataPresent mode, inherited columns are dropped unless the data
                // context has at least one column's binding path.
                if (cellDefinitions != null && this.InheritsColumns == AdvTreeNodeInheritsColumnsMode.IfColumnDataPresent)
                    if (!VerifyHasCellData(cellDefinitions))
                        cellDefinitions = null;
            }
            
            bool hasCells = cellDefinitions != null && cellDefinitions.Count > 0;
            VisualStateManager.GoToState(this, hasCells ? "HasCells" : "NoCells", false);

            this.CellDefinitions = cellDefinitions;
            this.SetupCellPanel();

            if (ItemsHost != null)
            {
                // A snapshot is taken because updating a child can alter the panel's children.
                foreach (AdvTreeNode node in ItemsHost.Children.OfType<AdvTreeNode>().ToList())
                {
                    node.UpdateCellDefinitions();
                }
            }
        }

        internal ColumnsPresenter GetEffectiveColumnsPresenter()
        {
            if (this.ColumnsPresenter != null)
                return this.ColumnsPresenter;

            AdvTreeNode parent = this.ParentNode;
            while (parent != null)
            {
                if (parent.ColumnsPresenter != null)
                    return parent.ColumnsPresenter;

                parent = parent.ParentNode;
            }

            return this.ParentTree.ColumnsPresenter;
        }

        internal bool VerifyHasCellData(ColumnDefinitionCollection cellDefinitions)
        {
            // A null data context never has cell data.
            if (this.DataContext == null)
                return false;

            foreach (ColumnDefinition cellDefinition in cellDefinitions)
            {
                if (this.DataContext.HasProperty(cellDefinition.BindingMemberPath))
                    return true;
            }
            return false;
        }

        protected internal int GetEffectiveAlternationCount(out AdvTreeNode alternationRoot)
        {
            // The nearest node with a locally set AlternationCount becomes the alternation root.
            // If none is found, the root is null and the tree's count is used.
            if (!AlternationCountProperty.IsUnsetValue(this))
            {
                alternationRoot = this;
                return AlternationCount;
            }
            else if (ParentNode != null)
                return ParentNode.GetEffectiveAlternationCount(out alternationRoot);

            alternationRoot = null;
            return ParentTree.AlternationCount;
        }

        /// <summary>
        /// Called when key is pressed and we are in editing mode.
        /// </summary>
        private void OnKeyDownEditing(KeyEventArgs e)
        {
            // Both comparisons test Return.
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                this.EndEdit(true);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                this.EndEdit(false);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Called when key is pressed and we are not in editing mode.
        /// </summary>
        private void OnKeyDownNotEditing(KeyEventArgs e)
        {
            // F2 starts an edit only when the node is editable internally, meaning it has no cells
            // and has a header.
            if (IsEditableInternal && e.Key == Key.F2)
            {
                e.Handled = ContentEditor.CanBeginEdit(e, this.BeginEditTriggerMode, this.IsSelected);
                if (e.Handled)
                {
                    this.BeginEdit();
                    return;
                }
            }
            else if (e.Key == Key.Return)
            {
                // In Multiple selection mode, Return toggles selection instead of expansion.
                // Expansion is also skipped when the user may not collapse the node.
                if (CanUserCollapse && HasItems && this.ParentTree.SelectionMode != SelectionMode.Multiple)
                {
                    IsExpanded = !IsExpanded;
                }
                else if (IsSelectableInternal && this.ParentTable.SelectionMode == SelectionMode.Multiple)
                {
                    IsSelected = !IsSelected;
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Space)
            {
                // When cells are selectable, Space belongs to the focused cell, so the node's
                // check box is not toggled.
                if (this.CheckBox != AdvTreeNodeCheckBoxType.None && !this.AreCellsSelectable)
                {
                    // Toggling a null (indeterminate) value stays null, because lifted negation of
                    // null is null.
                    this.IsChecked = !this.IsChecked;
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Right)
            {
                // Right and Left expand or collapse only when cells are not selectable. Otherwise
                // these keys move between cells.
                if (!AreCellsSelectable && HasItems && !IsExpanded && CanUserCollapse)
                {
                    IsExpanded = true;
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Left)
            {
                if (!AreCellsSelectable && HasItems && IsExpanded && CanUserCollapse)
                {
                    IsExpanded = false;
                    e.Handled = true;
                }
            }
        }

        private bool ShouldSortItemsByColumn()
        {
            if (ItemsHost == null)
                return false;

            foreach (AdvTreeNode childNode in ItemsHost.Children.OfType<AdvTreeNode>())
            {
                if (childNode.InheritsColumns == AdvTreeNodeInheritsColumnsMode.Always)
                    return true;

                if (childNode.InheritsColumns == AdvTreeNodeInheritsColumnsMode.IfColumnDataPresent &&
                    childNode.VerifyHasCellData(ColumnDefinitions))
                {
                    return true;
                }
            }

            return false;
        }

        private void SetupRootLineAdorner()
        {
            // The adorner exists only while root lines are shown and the node is expanded.
            // Otherwise it is detached and released.
            if (ShowRootLines && this.IsExpanded)
            {
                if (this.RootLineAdorner == null)
                {
                    this.RootLineAdorner = this.CreateRootLineAdorner();
                }
            }
            else if (this.RootLineAdorner != null)
            {
                this.RootLineAdorner.Detatch();
                this.RootLineAdorner = null;
            }
        }

        private void GoToState()
        {
            if (!_IsTemplateApplied)
                return;

            GoToSelectionBoxState();
            GoToExpandedState();
            GoToHasItemsState();
            GoToIsCheckedState();
        }

        private bool IsEditableInternal
        {
            // Editing the header is possible only without cell columns and with an explicitly set
            // Header.
            get { return IsEditable && CellDefinitions == null && !HeaderedItemsControl.HeaderProperty.IsUnsetValue(this);}
        }

        private void HandleShowRootLinesChanged(bool p)
        {
            this.SetupRootLineAdorner();
        }

        private void HandleColumnDefinitionsChanged(ColumnDefinitionCollection oldCollection, ColumnDefinitionCollection newCollection)
        {
            if (oldCollection != null)
            {
                oldCollection.CollectionChanged -= HandleColumnsDefinitionsCollectionChanged;
                // Logical-tree ownership is undone only for a collection this node adopted. A
                // shared collection owned elsewhere keeps its parent.
                if(oldCollection.Parent == this)
                {
                    this.RemoveLogicalChild(oldCollection);
                    foreach (ColumnDefinition i in oldCollection)
                        this.RemoveLogicalChild(i);
                    oldCollection.ClearValue(FrameworkContentElement.DataContextProperty);
                }
            }
            if(newCollection != null)
            {
                newCollection.CollectionChanged += HandleColumnsDefinitionsCollectionChanged;
                // Only an unowned collection is adopted as a logical child. Its DataContext is
                // bound to this node so column bindings resolve against the node's data.
                if(newCollection.Parent == null)
                {
                    this.AddLogicalChild(newCollection);
                    foreach (ColumnDefinition d in newCollection)
                        this.AddLogicalChild(d);
                    newCollection.Bind(FrameworkContentElement.DataContextProperty, this, FrameworkElement.DataContextProperty);
                }
            }
            SetupColumnsPresenter();
        }

        // Columns added or removed later are kept in the logical tree as well.
        private void HandleColumnsDefinitionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                    this.RemoveLogicalChild(item);
            }
            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                    AddLogicalChild(item);
            }
        }

        // The presenter is set up only when the node is expanded with its template applied. It is
        // released and hidden when the definitions become empty.
        private void SetupColumnsPresenter()
        {
            if (!_IsTemplateApplied)
                return;
            if (!this.IsExpanded)
                return;
            ColumnDefinitionCollection cellDefinitions = ColumnDefinitions;
            if (this.ColumnsPresenter != null)
            {
                if (cellDefinitions == null || cellDefinitions.Count == 0)
                {
                    this.ColumnsPresenter.HeaderHeightChanged -= HandleColumnsPresenterHeaderHeightChanged;
                    this.ColumnsPresenter.Visibility = Visibility.Collapsed;
                    this.ColumnsPresenter = null;
                }
            }
            else if (cellDefinitions != null && cellDefinitions.Count > 0)
            {
                this.ColumnsPresenter = GetTemplateChild("ColumnsPresenter") as ColumnsPresenter;
                if (ColumnsPresenter == null)
                    return;
                this.ColumnsPresenter.Visibility = Visibility.Visible;
                this.ColumnsPresenter.HeaderHeightChanged += HandleColumnsPresenterHeaderHeightChanged;
                // A header height of zero means the presenter has not been measured yet. The
                // margin is then applied when the HeaderHeightChanged event arrives.
                if (this.ColumnsPresenter.HeaderHeight > 0)
                {
                    SetItemsHostMarginForColumnsPresenter(this.ColumnsPresenter);
                }
            }
        }

        private void HandleColumnsPresenterHeaderHeightChanged(object sender, EventArgs e)
        {
            ColumnsPresenter cp = (ColumnsPresenter) sender;
            this.SetItemsHostMarginForColumnsPresenter(cp);
        }

        private void SetItemsHostMarginForColumnsPresenter(ColumnsPresenter columnsPresenter)
        {
            ItemsPresenter ip = GetTemplateChild("ItemsHost") as ItemsPresenter;
            if (ip == null)
                return;
            if (ColumnDefinitions != null)
            {
                // The items are pushed below the column header by its height. One extra unit is
                // added on the left and bottom. For example, a 24-high header with a zero margin
                // gives a margin of (1, 24, 0, 1).
                Thickness m = columnsPresenter.Margin;
                double h = columnsPresenter.HeaderHeight;
                m.Top += h;
                m.Left += 1;
                m.Bottom += 1;

                ip.Margin = m;
            }
            else
                ip.Margin = new Thickness(0);
        }

        private void HandleCheckBoxChanged(AdvTreeNodeCheckBoxType checkBoxType)
        {
            if (!_IsTemplateApplied)
                return;

            // The check box template part is looked up lazily, the first time a check box type
            // other than None is requested.
            if (_CheckBoxInstance == null && checkBoxType != AdvTreeNodeCheckBoxType.None)
            {
                _CheckBoxInstance = this.GetTemplateChild("CheckBox") as CheckBox;
                if (_CheckBoxInstance != null)
                {
                    _CheckBoxInstance.GotFocus += delegate(object s1, RoutedEventArgs e1)
                    {
                        // Without cell selection in Single mode, focusing the check box selects
                        // the row. Focus is then put back on the check box because selection may
                        // move it.
                        if (!this.ParentTree.CellSelect && this.ParentTree.SelectionMode == SelectionMode.Single)
                        {
                            this.IsSelected = true;
                            _CheckBoxInstance.Focus();
                        }
                    };
                }
            }

            if (_CheckBoxInstance != null)
            {
                if (checkBoxType == AdvTreeNodeCheckBoxType.None)
                    _CheckBoxInstance.Visibility = Visibility.Collapsed;
                else
                {
                    _CheckBoxInstance.Visibility = Visibility.Visible;
                    _CheckBoxInstance.IsThreeState = checkBoxType == AdvTreeNodeCheckBoxType.ThreeState;
                }
            }
        }

        private void HandleImageSourceChanged(ImageSource imageSource)
        {
            if (!_IsTemplateApplied)
                return;

            if (_Image == null && imageSource != null)
                _Image = GetTemplateChild("Image") as Image;
            if (_Image != null)
                _Image.Visibility = imageSource != null ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        // Only nodes without their own presenter copy the sort order from the nearest effective
        // presenter. This is done on expand so that newly shown children match.
        private void SyncSortDescriptions()
        {
            if (!_IsTemplateApplied)
                return;
            if (this.ColumnsPresenter != null)
                return;

            ColumnsPresenter cp1 = GetEffectiveColumnsPresenter();
            if (cp1 != null)
            {
                if (this.Items.SortDescriptions.Count > 0)
                    this.Items.SortDescriptions.Clear();
                foreach (SortDescription sd in cp1.SortDescriptions)
                {
                    this.Items.SortDescriptions.Add(sd);
                }
            }
        }
        
        private void HandleIsExpandedChanged(bool newIsExpanded)
        {
            if (newIsExpanded)
            {
                // update cell sizes if we have items
                SetInitialColumnWidths();

                SetupColumnsPresenter();
                SyncSortDescriptions();
                OnExpanded();
            }
            else
            {
                OnCollapsed();
            }

            if (_IsTemplateApplied)
            {
                SetupRootLineAdorner();
                GoToExpandedState();

                // The header height and root lines depend on expansion, so the measure is
                // invalidated.
                this.InvalidateMeasure();
            }
        }

        private void HandleIsCheckedChanged(bool? newIsChecked)
        {
            if (newIsChecked.HasValue)
            {
                if (newIsChecked.Value)
                    OnChecked();
                else
                    OnUnchecked();
            }

            GoToIsCheckedState();
        }

        private void HandleExpanderButtonTypeChanged(AdvTreeNodeExpanderButtonType oldType, AdvTreeNodeExpanderButtonType newType)
        {
            object resourceKey = null;
            if (newType == AdvTreeNodeExpanderButtonType.Triangle)
                resourceKey = TriangleExpanderToggleButtonStyleKey;
            else if (newType == AdvTreeNodeExpanderButtonType.PlusMinus)
                resourceKey = PlusMinusExpanderToggleButtonStyleKey;

            // A null resource key results when the button type is neither Triangle nor PlusMinus.
            if(Expander != null)
                Expander.SetResourceReference(StyleProperty, resourceKey);
        }

        private void GoToEditingState()
        {
            VisualStateManager.GoToState(this, IsEditing ? "Editing" : "NotEditing", true);
        }

        private void GoToExpandedState()
        {
            if (!_IsTemplateApplied)
                return;
            VisualStateManager.GoToState(this, IsExpanded ? "Expanded" : "Collapsed", true);
        }

        private void GoToSelectionBoxState()
        {
            if (!_IsTemplateApplied || ParentTree == null)
                return;
            AdvTreeSelectionBoxType selectionBoxType = ParentTree.SelectionBoxType;
            string sState;
            if (selectionBoxType == AdvTreeSelectionBoxType.None)
                sState = "NoSelectionBox";
            else if (selectionBoxType == AdvTreeSelectionBoxType.Contained)
                sState = "ContainedSelectionBox";
            else 
                sState = "FullSelectionBox";
            VisualStateManager.GoToState(this, sState, false);
            if (selectionBoxType != AdvTreeSelectionBoxType.None)
            {
                FrameworkElement border = GetTemplateChild("SelectionBorder") as FrameworkElement;
                if (border != null)
                    border.SetResourceReference(StyleProperty,
                        selectionBoxType == AdvTreeSelectionBoxType.Full ? FullSelectionBoxBorderStyleKey :
                        ContainedSelectionBoxBorderStyleKey);

                border = GetTemplateChild("HighlightBorder") as FrameworkElement;
                if (border != null)
                    border.SetResourceReference(StyleProperty,
                        selectionBoxType == AdvTreeSelectionBoxType.Full ? FullHighlightBoxBorderStyleKey :
                        ContainedHighlightBoxBorderStyleKey);                
            }

            if(this.IsLoaded)
                SetupSelectionBox();
        }

        private void GoToHasItemsState()
        {
            if (!_IsTemplateApplied)
                return;
            VisualStateManager.GoToState(this, HasItems ? "HasItems" : "NoItems", true);
        }

        private void GoToIsCheckedState()
        {
            if (!_IsTemplateApplied)
                return;
            if (IsChecked.HasValue)
                VisualStateManager.GoToState(this, IsChecked.Value ? "Checked" : "Unchecked", true);
            else
                VisualStateManager.GoToState(this, "Indeterminant", true);
        }

        private void SetupSelectionBox()
        {
            if (!_IsTemplateApplied || _Highlights == null || ParentTree == null)
                return;
            if (ParentTree.SelectionBoxType == AdvTreeSelectionBoxType.Contained)
            {
                if (this.CellDefinitions != null)
                {
                    _Highlights.Margin = new Thickness(0, 0, 1, 0);
                }
                else
                    _Highlights.Margin = new Thickness(0);
            }
            else
            {
                // For a full-width box, the highlight extends left to the tree edge and right
                // through the tree's padding. For example, a node 40 units in with padding 5 gives
                // a margin of (-39, 0, -5, 0).
                double left = this.TranslatePoint(new Point(), ParentTree).X;

                if (left > 0)
                {
                    double right = ParentTree.Padding.Right;

                    _Highlights.Margin = new Thickness(-left + 1, 0, -right, 0);
                }
            }
        }

        private void EnsureInitialColumnWidths()
        {
            ColumnDefinitionCollection columnDefinitions = this.ColumnDefinitions;

            if (this.HasItems && columnDefinitions != null && columnDefinitions.Count > 0)
            {
                // The widths are deferred until ContextIdle, so the children have been laid out
                // before they are measured.
                this.Dispatcher.BeginInvoke(new Action(this.SetInitialColumnWidths), DispatcherPriority.ContextIdle);                
            }
        }

        private void SetInitialColumnWidths()
        {
            if (ItemsHost != null && ColumnDefinitions != null && this.ColumnsPresenter != null)
            {
                this.ColumnDefinitions.SetColumnWidths(this);
            }
        }

        internal IEnumerable<AdvTreeNode> EnumerateNodesForColumns(ColumnDefinitionCollection columns)
        {
            foreach (AdvTreeNode childNode in this.ItemsHost.Children.OfType<AdvTreeNode>())
            {
                // Only children sharing these exact column definitions are yielded. A subtree with
                // different columns is skipped along with its descendants.
                if (childNode.CellDefinitions == columns)
                {
                    yield return childNode;
                    if (childNode.HasItems && childNode.IsExpanded)
                    {
                        foreach (AdvTreeNode descendentNode in childNode.EnumerateNodesForColumns(columns))
                            yield return descendentNode;
                    }
                }
            }
        }
    }
}
