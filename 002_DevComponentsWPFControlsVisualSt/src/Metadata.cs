/*
 * Supplies design-time metadata to the WPF designer. Each read of the AttributeTable property
 * builds a new AttributeTableBuilder, attaches a ToolboxBrowsableAttribute to each listed control
 * type, and returns the finished table. Types given false are kept out of the toolbox and types
 * given true are listed there.
 */
using System.Windows;
using DevComponents.WPF.Controls;
using DevComponents.WPF.Controls.Primitives;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Metadata;

namespace DevComponents.WPF.Controls.VisualStudio.Design
{
    /// <summary>
    /// Implements IProvideAttributeTable so design tooling can ask this class for its attribute
    /// table.
    /// </summary>
    public class Metadata : IProvideAttributeTable
    {
        public AttributeTable AttributeTable
        {
            get
            {
                // The table is not cached, so every get runs CreateAttributeTable again and each
                // caller receives a newly built table with the same contents.
                var builder = CreateAttributeTable();
                return builder.CreateTable();
            }
        }

        /// <summary>
        /// Each AddCustomAttributes call attaches one attribute to one type. The builder is
        /// returned before CreateTable is called, so the getter decides when the table is
        /// finalized.
        /// </summary>
        private static AttributeTableBuilder CreateAttributeTable()
        {
            var builder = new AttributeTableBuilder();

            // Building blocks of the tree and grid controls, such as presenters, panels, cells,
            // rows and adorners, are marked false so they stay out of the toolbox.
            builder.AddCustomAttributes(typeof(ColumnsPresenter), new ToolboxBrowsableAttribute(false));
            builder.AddCustomAttributes(typeof(ColumnPresenter), new ToolboxBrowsableAttribute(false));
            builder.AddCustomAttributes(typeof(AdvTreeNode), new ToolboxBrowsableAttribute(false));
            builder.AddCustomAttributes(typeof(AdvTreeCellPanel), new ToolboxBrowsableAttribute(false));
            builder.AddCustomAttributes(typeof(VirtualizingTreePanel), new ToolboxBrowsableAttribute(false));
            builder.AddCustomAttributes(typeof(HierarchicalVirtualizingStackPanel), new ToolboxBrowsableAttribute(false));
            builder.AddCustomAttributes(typeof(AdvTreeCell), new ToolboxBrowsableAttribute(false));
            builder.AddCustomAttributes(typeof (RootLineAdorner), new ToolboxBrowsableAttribute(false));
            builder.AddCustomAttributes(typeof(AdvGridCell), new ToolboxBrowsableAttribute(false));
            builder.AddCustomAttributes(typeof(AdvGridRow), new ToolboxBrowsableAttribute(false));
            builder.AddCustomAttributes(typeof (AdvGrid), new ToolboxBrowsableAttribute(false));
            builder.AddCustomAttributes(typeof(AdvGridCellPanel), new ToolboxBrowsableAttribute(false));
            builder.AddCustomAttributes(typeof(VirtualizingGridPanel), new ToolboxBrowsableAttribute(false));
            builder.AddCustomAttributes(typeof (TemplatedDragDropAdorner), new ToolboxBrowsableAttribute(false));
            builder.AddCustomAttributes(typeof(ColumnsPresenterPanel), new ToolboxBrowsableAttribute(false));
            builder.AddCustomAttributes(typeof(InsertionAdorner), new ToolboxBrowsableAttribute(false));
            builder.AddCustomAttributes(typeof(SelectableItem), new ToolboxBrowsableAttribute(false));
            builder.AddCustomAttributes(typeof(StaticMemberPicker), new ToolboxBrowsableAttribute(false));

            // Property grid parts, editors and helper controls are hidden from the toolbox in the
            // same way.
            builder.AddCustomAttributes(typeof(PropertyGridItemsControl), new ToolboxBrowsableAttribute(false));
            builder.AddCustomAttributes(typeof(PropertyGridItem), new ToolboxBrowsableAttribute(false));
            builder.AddCustomAttributes(typeof(PropertyGridEditor), new ToolboxBrowsableAttribute(false));
            builder.AddCustomAttributes(typeof(PropertyGridCollectionEditor), new ToolboxBrowsableAttribute(false));
            builder.AddCustomAttributes(typeof(PrimitiveTypeCollectionEditor), new ToolboxBrowsableAttribute(false));
            builder.AddCustomAttributes(typeof(PropertyGridItemsControl), new ToolboxBrowsableAttribute(false));
            builder.AddCustomAttributes(typeof(DropDownButton), new ToolboxBrowsableAttribute(false));
            builder.AddCustomAttributes(typeof(AdvToolBarPanel), new ToolboxBrowsableAttribute(false));
            builder.AddCustomAttributes(typeof (SelectableItemBox), new ToolboxBrowsableAttribute(false));
            // BrushControl and ColorControl differ from the rest of this group: true keeps them
            // visible in the toolbox.
            builder.AddCustomAttributes(typeof(BrushControl), new ToolboxBrowsableAttribute(true));
            builder.AddCustomAttributes(typeof(ColorControl), new ToolboxBrowsableAttribute(true));

            // These top-level controls, which a user places directly on a design surface, are
            // exposed in the toolbox.
            builder.AddCustomAttributes(typeof(AdvToolBar), new ToolboxBrowsableAttribute(true));
            builder.AddCustomAttributes(typeof(AdvTree), new ToolboxBrowsableAttribute(true));
            builder.AddCustomAttributes(typeof(PropertyGrid), new ToolboxBrowsableAttribute(true));

            return builder;
        }
    }
}
