/*
 * Code-behind for a menu resource dictionary. It exposes ComponentResourceKey fields naming the
 * styles, brushes, sizes and templates used for menus, context menus, separators and menu items,
 * and its constructor loads the dictionary's XAML content.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
namespace DevComponents.WPF.Controls
{
    public partial class MenuResources : ResourceDictionary
    {
        #region Resource Keys
        /// <summary>
        /// A ComponentResourceKey equals any other key with the same type and resource ID, so these
        /// fields find only resources declared with typeof(MenuResources) and exactly these ID
        /// strings. Renaming an ID silently breaks the lookup. These first keys name whole styles
        /// for vertical menus, context menus and menu items.
        /// </summary>
        public static readonly ComponentResourceKey VerticalMenuStyleKey = new ComponentResourceKey(typeof(MenuResources), "VerticalMenuStyleKey");
        public static readonly ComponentResourceKey ContextMenuStyleKey = new ComponentResourceKey(typeof(MenuResources), "ContextMenuStyleKey");
        public static readonly ComponentResourceKey MenuItemStyleKey = new ComponentResourceKey(typeof(MenuResources), "MenuItemStyleKey");
        
        /// <summary>
        /// Keys for the context menu's appearance: background, border, the left margin strip's
        /// brushes and width, padding and corner radius.
        /// </summary>
        public static readonly ComponentResourceKey ContextMenuBackgroundKey = new ComponentResourceKey(typeof(MenuResources), "ContextMenuBackgroundKey");
        public static readonly ComponentResourceKey ContextMenuBorderBrushKey = new ComponentResourceKey(typeof(MenuResources), "ContextMenuBorderBrushKey");
        public static readonly ComponentResourceKey ContextMenuLeftMarginBorderBrushKey = new ComponentResourceKey(typeof(MenuResources), "ContextMenuLeftMarginBorderBrushKey");
        public static readonly ComponentResourceKey ContextMenuLeftMarginBackgroundKey = new ComponentResourceKey(typeof(MenuResources), "ContextMenuLeftMarginBackgroundKey");
        public static readonly ComponentResourceKey ContextMenuLeftMarginWidthKey = new ComponentResourceKey(typeof(MenuResources), "ContextMenuLeftMarginWidthKey");
        public static readonly ComponentResourceKey ContextMenuPaddingKey = new ComponentResourceKey(typeof(MenuResources), "ContextMenuPaddingKey");
        public static readonly ComponentResourceKey ContextMenuCornerRadiusKey=new ComponentResourceKey(typeof(MenuResources),"ContextMenuCornerRadiusKey");
       
        /// <summary>
        /// Keys for separator brush, size and margin.
        /// </summary>
        public static readonly ComponentResourceKey SeparatorBrushKey = new ComponentResourceKey(typeof(MenuResources), "SeparatorBrushKey");
        public static readonly ComponentResourceKey SeparatorSizeKey = new ComponentResourceKey(typeof(MenuResources), "SeparatorSizeKey");
        public static readonly ComponentResourceKey SeparatorMarginKey = new ComponentResourceKey(typeof(MenuResources), "SeparatorMarginKey");

        /// <summary>
        /// Keys for menu item template, padding, highlight brushes, normal and disabled foreground,
        /// and the check mark template.
        /// </summary>
        public static readonly ComponentResourceKey MenuItemTemplateKey = new ComponentResourceKey(typeof(MenuResources), "MenuItemTemplateKey");
        public static readonly ComponentResourceKey MenuItemPaddingKey = new ComponentResourceKey(typeof(MenuResources), "MenuItemPaddingKey");
        public static readonly ComponentResourceKey MenuItemHighlightBorderBrushKey = new ComponentResourceKey(typeof(MenuResources), "MenuItemHighlightBorderBrushKey");
        public static readonly ComponentResourceKey MenuItemHighlightInnerBorderBrushKey = new ComponentResourceKey(typeof(MenuResources), "MenuItemHighlightInnerBorderBrushKey");
        public static readonly ComponentResourceKey MenuItemHighlightBackgroundKey = new ComponentResourceKey(typeof(MenuResources), "MenuItemHighlightBackgroundKey");
        public static readonly ComponentResourceKey MenuItemForegroundKey = new ComponentResourceKey(typeof(MenuResources), "MenuItemForegroundKey");
        public static readonly ComponentResourceKey MenuItemDisabledForegroundKey = new ComponentResourceKey(typeof(MenuResources), "MenuItemDisabledForegroundKey");
        public static readonly ComponentResourceKey MenuItemCheckControlTemplateKey = new ComponentResourceKey(typeof(MenuResources), "MenuItemCheckControlTemplateKey");
        #endregion
        /// <summary>
        /// InitializeComponent fills this dictionary from its XAML, so the keyed resources exist
        /// only after construction.
        /// </summary>
        public MenuResources()
        {
            InitializeComponent();
        }
    }
}
