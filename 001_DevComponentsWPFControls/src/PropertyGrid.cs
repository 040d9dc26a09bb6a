using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// A control which displays a property grid editing one or multiple objects.
    /// </summary>
    [DesignTimeVisible(true)]
    public class PropertyGrid
        : Control
    {
        #region Public

        static PropertyGrid()
        {
            // The theme style is looked up by PropertyGrid's own type rather than by the Control
            // base type.
            DefaultStyleKeyProperty.OverrideMetadata( typeof( PropertyGrid ), new FrameworkPropertyMetadata( typeof( PropertyGrid ) ) );
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public PropertyGrid()
        {
            // Every PropertyGridItem selection bubbles here, where the previous selection is
            // cleared so that only one property stays selected.
            AddHandler( PropertyGridItem.SelectedEvent, new RoutedEventHandler( HandlePropertyGridItemSelected ) );
            // Handled parameter of add handler must be true so that it fires after the property is set.
            AddHandler( PropertyGridItem.UnselectedEvent, new RoutedEventHandler( HandlePropertyGridItemUnselected ), true );
        }

        /// <summary>
        /// Event raised when the SelectedObject property has Changed.
        /// </summary>
        public event RoutedEventHandler SelectedObjectChanged
        {
            add { AddHandler( SelectedObjectChangedEvent, value ); }
            remove { RemoveHandler( SelectedObjectChangedEvent, value ); }
        }

        /// <summary>
        /// Occurs when the SelectedObjects property value changes.
        /// </summary>
        public event RoutedEventHandler SelectedObjectsChanged
        {
            add { AddHandler( SelectedObjectsChangedEvent, value ); }
            remove { RemoveHandler( SelectedObjectsChangedEvent, value ); }
        }

        /// <summary>
        /// Gets the collection of the PropertyGridProperty objects which will be synthesized from the object being edited in the PropertyGrid.
        /// </summary>
        [Browsable( false )]
        public PropertyGridPropertyCollection Properties
        {
            get
            {
                // Calls directly to the field and not the property, setters may call into this property's getter resulting 
                // in an infinite loop if this value is never set. 
                // This can happen because we set the DefaultEditorDescriptors in the Properties constructor and then in the Properties
                // constructor the Default Styles are loaded which calls DefaultEditorDescriptors.Add which may invoke a binding on the 
                // Properties collection
                if ( _Properties == null )
                {
                    // Created on first read, with this grid as its owner.
                    _Properties = new PropertyGridPropertyCollection( this );
                }

                return _Properties;
            }
        }
        private PropertyGridPropertyCollection _Properties;

        /// <summary>
        /// Gets the set of custom editors which define what editor to select for a supplied value. You can use this to add or remove sets or individual
        /// editor descriptors.
        /// </summary>
        [Browsable( false )]
        public EditorDescriptorSet DefaultEditorDescriptors
        {
            get
            {
                // Evaluates the field and not the property, otherwise a stack overflow will result because
                // the property getter check's to see if the property equals null, which evaluates the getter
                // which will then call it's self (because still at this point it would equal null since we have
                // not yet set the value we are evaluating).
                if ( _EditorDescriptors == null )
                    _EditorDescriptors = new EditorDescriptorSet( );
                return _EditorDescriptors;
            }
            // Replacing the set affects later editor lookups. Assigning null makes the next read
            // create a new empty set.
            set { _EditorDescriptors = value; }
        }
        private EditorDescriptorSet _EditorDescriptors;

        /// <summary>
        /// Gets the collection of PropertyDefinition which are used
        /// to customize how a property is handled. You can use this to
        /// customize the way certain properties' editors are displayed as well
        /// as exclude properties or map multiple properties.
        /// </summary>
        [Browsable( false )]
        public PropertyDefinitionCollection PropertyDefinitions
        {
            get
            {
                // Evaluates the field and not the property, otherwise a stack overflow will result because
                // the property getter check's to see if the property equals null, which evaluates the getter
                // which will then call it's self (because still at this point it would equal null since we have
                // not yet set the value we are evaluating).
                if ( _PropertyDefinitions == null )
                    _PropertyDefinitions = new PropertyDefinitionCollection( );
                return _PropertyDefinitions;
            }
        }
        private PropertyDefinitionCollection _PropertyDefinitions;

        /// <summary>
        /// Gets the collection of items in the tool bar.
        /// </summary>
        [Browsable( false )]
        public ObservableCollection<object> ToolBarItems
        {
            get
            {
                if ( _ToolBarItems == null )
                {
                    // The field is assigned before CreateDefaultToolBarItems runs because that
                    // method reads ToolBarItems. If the field were still null, the getter would
                    // enter this branch again and recurse without end.
                    _ToolBarItems = new ObservableCollection<object>( );
                    CreateDefaultToolBarItems( );
                }
                return _ToolBarItems;
            }
        }
        private ObservableCollection<object> _ToolBarItems = null; // Lazily initalized.

        /// <summary>
        /// Gets a reference to the PropertyItemsControl in the PropertyGrid template.
        /// </summary>
        [Browsable( false )]
        public PropertyGridItemsControl PropertyItemsControl
        {
            // This is null until OnApplyTemplate runs. FindContainer, GetPropertyGridItems and
            // GetLastItemInCategory require the template to have been applied.
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the maximum sub level when ShowSubProperties is true.
        /// Sets the maximum sub level when ShowSubProperties is true. Default value of 8 prevents potential infinite recursion.
        /// </summary>
        [Category( "PropertyGrid" )]
        [Description( "Sets the maximum sub level when ShowSubProperties is true. Default value of 8 prevents potential infinite recursion." )]
        [Browsable( true )]
        public int MaxSubPropertyLevel
        {
            get { return _MaxSubPropertyLevel; }
            // The value is stored as given. The default of 8 comes from the field initializer.
            set { _MaxSubPropertyLevel = value; }
        }

        #endregion

        #region BrowsableAttributes

        /// <summary>
        /// Gets or an attribute collection which when set is used in call to TypeDescriptor.GetProperties
        /// </summary>
        [Browsable( true )]
        [Category( "PropertyGrid" )]
        [Description( "An attribute collection which when set is used in call to TypeDescriptor.GetProperties" )]
        public AttributeCollection BrowsableAttributes
        {
            get { return ( AttributeCollection )GetValue( BrowsableAttributesProperty ); }
            set { SetValue( BrowsableAttributesProperty, value ); }
        }

        /// <summary>
        /// BrowsableAttributes DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty BrowsableAttributesProperty =
            DependencyProperty.Register( "BrowsableAttributes", typeof( AttributeCollection ), typeof( PropertyGrid ), new UIPropertyMetadata( null ) );

        #endregion

        #region CommitOnValueChanged

        /// <summary>
        /// Gets or sets whether the value should be committed when any change to the underlying editor value occurs or not, applies to all the property grid properties.
        /// </summary>
        public bool CommitOnValueChanged
        {
            get { return ( bool )GetValue( CommitOnValueChangedProperty ); }
            // SetCurrentValue changes the effective value without replacing its source, so a
            // binding or style setter on CommitOnValueChanged stays in place after an assignment
            // from code.
            set { SetCurrentValue( CommitOnValueChangedProperty, value ); }
        }

        /// <summary>
        /// CommitOnValueChanged DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty CommitOnValueChangedProperty =
            PropertyGridEditor.CommitOnValueChangedProperty.AddOwner(typeof(PropertyGrid));

        #endregion

        #region CustomPropertyDefinitions

        /// <summary>
        /// Gets or sets a bindable collection of PropertyDefinitions which are added to the the property grid's PropertyDefinitions list.
        /// </summary>
        [Browsable( true )]
        [Category( "PropertyGrid" )]
        [Description( "A bindable collection of PropertyDefinitions which are added to the the property grid's PropertyDefinitions list." )]
        public IList<PropertyDefinition> CustomPropertyDefinitions
        {
            // The property is registered with type ICollection<PropertyDefinition>, but this
            // getter and the change callback cast to IList<PropertyDefinition>, so any assigned
            // value must implement IList<PropertyDefinition>.
            get { return ( IList<PropertyDefinition> )GetValue( CustomPropertyDefinitionsProperty ); }
            set { SetValue( CustomPropertyDefinitionsProperty, value ); }
        }

        /// <summary>
        /// CustomPropertyDefinitions DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty CustomPropertyDefinitionsProperty =
            DependencyProperty.Register( "CustomPropertyDefinitions", typeof( ICollection<PropertyDefinition> ), typeof( PropertyGrid ), new PropertyMetadata( null,
                ( s, e ) => ( ( PropertyGrid )s ).HandleCustomPropertyDefinitionsChanged( ( IList<PropertyDefinition> )e.OldValue, ( IList<PropertyDefinition> )e.NewValue ) ) );

        #endregion

        #region ErrorNotification

        /// <summary>
        /// Gets or sets the validation error notification which controls how validation errors are reported to the user.
        /// </summary>
        [Category( "PropertyGrid" )]
        [Browsable( true )]
        [Description( "Determines how validation errors are reported to the user." )]
        public ValidationErrorNotificationType ErrorNotification
        {
            get { return ( ValidationErrorNotificationType )GetValue( ErrorNotificationProperty ); }
            set { SetValue( ErrorNotificationProperty, value ); }
        }

        /// <summary>
        /// Identifies the ErrorNotification dependency property.
        /// </summary>
        public static readonly DependencyProperty ErrorNotificationProperty =
            PropertyGridEditor.ErrorNotificationProperty.AddOwner(typeof(PropertyGrid));

        #endregion

        #region ExpanderAlignment

        /// <summary>
        /// Gets or sets how the expander buttons for sub properties are displayed. By default they are displayed
        /// in the left margin column. Setting this property to <see cref="PropertyGridExpanderAlignment.Property"/>, they will
        /// be displayed indented according the sub properties level in the hierarchy.
        /// </summary>
        [Browsable( true )]
        [Description( "Specifies whethehr expander buttons for sub properties are aligned in a single column or indented according to the sub property's level in the hierarchy." )]
        [Category( "PropertyGrid" )]
        public PropertyGridExpanderAlignment ExpanderAlignment
        {
            get { return ( PropertyGridExpanderAlignment )GetValue( ExpanderAlignmentProperty ); }
            set { SetValue( ExpanderAlignmentProperty, value ); }
        }

        /// <summary>
        /// Identifies the <see cref="ExpanderAlignment"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ExpanderAlignmentProperty =
            DependencyProperty.Register( "ExpanderAlignment", typeof( PropertyGridExpanderAlignment ), typeof( PropertyGrid ), new PropertyMetadata( PropertyGridExpanderAlignment.LeftMargin ) );

        #endregion

        #region Filter

        /// <summary>
        /// Gets or sets a string by which to filter properties. If so, only properties with a display name containing
        /// the filter are shown.
        /// </summary>
        [Browsable( true )]
        [Category( "PropertyGrid" )]
        [Description( "A string by which to filter properties. If a property's display name contains the filter string, then the property will be displayed." )]
        public string Filter
        {
            get { return ( string )GetValue( FilterProperty ); }
            set { SetValue( FilterProperty, value ); }
        }

        /// <summary>
        /// FilterProperty DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty FilterProperty =
            DependencyProperty.Register( "Filter", typeof( string ), typeof( PropertyGrid ), new PropertyMetadata( null, ( s, e ) => ( ( PropertyGrid )s ).HandleFilterChanged( ( string )e.OldValue, ( string )e.NewValue ) ) );

        #endregion

        #region IgnoredCategories

        /// <summary>
        /// Gets or sets a list of names of categories to leave out of the property grid.
        /// </summary>
        [Browsable( true )]
        [Category( "PropertyGrid" )]
        [Description( "A list of names of categories to leave out of the property grid." )]
        public IList<string> IgnoredCategories
        {
            get { return ( IList<string> )GetValue( IgnoredCategoriesProperty ); }
            set { SetValue( IgnoredCategoriesProperty, value ); }
        }

        /// <summary>
        /// IgnoredCategories DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IgnoredCategoriesProperty =
            DependencyProperty.Register( "IgnoredCategories", typeof( IList<string> ), typeof( PropertyGrid ),
              new UIPropertyMetadata( null ) );

        #endregion

        #region IgnoredProperties

        /// <summary>
        /// Gets or sets a list of the the names of properties to leave out of the property grid.  
        /// </summary>
        [Browsable( true )]
        [Category( "PropertyGrid" )]
        [Description( "A list of the the names of properties to leave out of the property grid." )]
        public IList<string> IgnoredProperties
        {
            get { return ( IList<string> )GetValue( IgnoredPropertiesProperty ); }
            set { SetValue( IgnoredPropertiesProperty, value ); }
        }

        /// <summary>
        /// IgnoredProperties DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IgnoredPropertiesProperty =
            DependencyProperty.Register( "IgnoredProperties", typeof( IList<string> ), typeof( PropertyGrid ),
              new UIPropertyMetadata( null ) );

        #endregion

        #region InnerLeftMargin

        /// <summary>
        /// Gets or sets the width of the space between the property grid's left border and the beginning of the property item headers.
        /// This is the area in which the expander buttons are located.
        /// </summary>
        [Category( "PropertyGrid" )]
        [Browsable( true )]
        [Description( "The width of the space between the property grid's left and the beginning of the item headers. This area is where the expand buttons are located." )]
        public double InnerLeftMargin
        {
            // The default is 20.
            get { return ( double )GetValue( InnerLeftMarginProperty ); }
            set { SetValue( InnerLeftMarginProperty, value ); }
        }

        /// <summary>
        /// Identifies the InnerLeftMargin dependency property.
        /// </summary>
        public static readonly DependencyProperty InnerLeftMarginProperty =
            DependencyProperty.Register( "InnerLeftMargin", typeof( double ), typeof( PropertyGrid ), new UIPropertyMetadata( 20.0 ) );

        #endregion

        #region IsActive

        /// <summary>
        /// Gets whether the property grid is active or not.
        /// </summary>
        [Browsable( false )]
        public bool IsActive
        {
            get { return ( bool )GetValue( IsActiveProperty ); }
            // Written only by OnIsKeyboardFocusWithinChanged in this class.
            private set { SetValue( IsActivePropertyKey, value ); }
        }

        /// <summary>
        /// Identifies the IsActive dependency property key.
        /// </summary>
        public static readonly DependencyPropertyKey IsActivePropertyKey =
            DependencyProperty.RegisterReadOnly( "IsActive", typeof( bool ), typeof( PropertyGrid ), new PropertyMetadata( false ) );
        
        /// <summary>
        /// Identifies the IsActive dependency property.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty = IsActivePropertyKey.DependencyProperty;

        #endregion

        #region IsSelectionFocusAware

        /// <summary>
        /// Gets or sets whether the selected item's highlight color is a different color when the property grid does not have focus.
        /// </summary>
        [Browsable( true )]
        [Description( "When true, the selected item's highlight color is a different color when the property grid does not have focus." )]
        [Category( "PropertyGrid" )]
        public bool IsSelectionFocusAware
        {
            get { return ( bool )GetValue( IsSelectionFocusAwareProperty ); }
            set { SetValue( IsSelectionFocusAwareProperty, value ); }
        }

        /// <summary>
        /// Identifies the IsSelectionFocusAware dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSelectionFocusAwareProperty =
            DependencyProperty.Register( "IsSelectionFocusAware", typeof( bool ), typeof( PropertyGrid ), new PropertyMetadata( true ) );

        #endregion

        #region PropertyValidator

        /// <summary>
        /// Gets or sets an IPropertyGridPropertyValidator which when implemented allows for callbacks to check if a specific property is valid given a value before it is set.
        /// </summary>
        [Browsable( false )]
        public IPropertyGridPropertyValidator PropertyValidator
        {
            get { return ( IPropertyGridPropertyValidator )GetValue( PropertyValidatorProperty ); }
            set { SetValue( PropertyValidatorProperty, value ); }
        }

        /// <summary>
        /// PropertyValidator DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty PropertyValidatorProperty =
            DependencyProperty.Register( "PropertyValidator", typeof( IPropertyGridPropertyValidator ), typeof( PropertyGrid ),
              new PropertyMetadata( null ) );

        #endregion

        #region SelectedObject

        /// <summary>
        /// Gets or sets the object who's properties are to be edited in the property grid.
        /// </summary>
        [Description( "The object which the property grid is bound to and who's properties are being edited." )]
        [Category( "PropertyGrid" )]
        [Browsable( true )]
        public object SelectedObject
        {
            get { return GetValue( SelectedObjectProperty ); }
            set { SetValue( SelectedObjectProperty, value ); }
        }

        /// <summary>
        /// SelectedObject DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty SelectedObjectProperty =
            DependencyProperty.Register( "SelectedObject", typeof( object ), typeof( PropertyGrid ),
              new UIPropertyMetadata( null, ( s, e ) => ( ( PropertyGrid )s ).HandleSelectedObjectChanged( e.OldValue, e.NewValue ) ) );

        #endregion

        #region SelectedObjects

        /// <summary>
        /// Gets or sets the collection of objects which are being actively edited in the PropertyGrid.
        /// </summary>
        [Browsable( false )]
        public IList SelectedObjects
        {
            get { return ( IList )GetValue( SelectedObjectsProperty ); }
            set { SetValue( SelectedObjectsProperty, value ); }
        }

        /// <summary>
        /// SelectedObjects DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty SelectedObjectsProperty =
            DependencyProperty.Register( "SelectedObjects", typeof( IList ), typeof( PropertyGrid ), new PropertyMetadata( null, ( s, e ) => ( ( PropertyGrid )s ).HandleSelectedObjectsChanged( ( IList )e.OldValue, ( IEnumerable )e.NewValue ) ) );

        #endregion

        #region SelectedProperty

        /// <summary>
        /// Gets or sets the selected property in the property grid.
        /// </summary>
        [Browsable( false )]
        public PropertyGridProperty SelectedProperty
        {
            get { return ( PropertyGridProperty )GetValue( SelectedPropertyProperty ); }
            set { SetValue( SelectedPropertyProperty, value ); }
        }

        /// <summary>
        /// SelectedProperty DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty SelectedPropertyProperty =
          DependencyProperty.Register( "SelectedProperty", typeof( PropertyGridProperty ), typeof( PropertyGrid ),
            new UIPropertyMetadata( null, ( s, e ) => ( ( PropertyGrid )s ).HandleSelectedPropertyChanged( ( PropertyGridProperty )e.OldValue, ( PropertyGridProperty )e.NewValue ) ) );

        #endregion

        #region ShowAdvancedPropertiesButton

        /// <summary>
        /// Gets or sets whether the built-in advanced properties button is shown.
        /// </summary>
        [Browsable( true )]
        [Description( "Specifies whether the built-in advanced properties button is shown." )]
        [Category( "PropertyGrid" )]
        public bool ShowAdvancedPropertiesButton
        {
            get { return ( bool )GetValue( ShowAdvancedPropertiesButtonProperty ); }
            set { SetValue( ShowAdvancedPropertiesButtonProperty, value ); }
        }

        /// <summary>
        /// ShowAdvancedPropertiesButton DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty ShowAdvancedPropertiesButtonProperty =
            PropertyGridItem.ShowAdvancedPropertiesButtonProperty.AddOwner(typeof(PropertyGrid));

        #endregion

        #region ShowAttachedDependencyProperties

        /// <summary>
        /// Specifies whether attached dependency properties should be shown.
        /// </summary>
        [Browsable( true )]
        [Description( "Specifies whether attached dependency properties should be shown." )]
        [Category( "PropertyGrid" )]
        public bool ShowAttachedDependencyProperties
        {
            // Any change reloads all properties. The default is false.
            get { return ( bool )GetValue( ShowAttachedDependencyPropertiesProperty ); }
            set { SetValue( ShowAttachedDependencyPropertiesProperty, value ); }
        }

        /// <summary>
        /// ShowAttachedDependencyProperties DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty ShowAttachedDependencyPropertiesProperty =
            DependencyProperty.Register( "ShowAttachedDependencyProperties", typeof( bool ), typeof( PropertyGrid ), new PropertyMetadata( ( s, e ) => ( ( PropertyGrid )s ).Properties.Load( ) ) );

        #endregion

        #region ShowCategories

        /// <summary>
        /// Gets or sets whether properties are displayed in categories.
        /// </summary>
        [Browsable( true )]
        [Category( "PropertyGrid" )]
        [Description( "Specifies whether properties are displayed in categories." )]
        public bool ShowCategories
        {
            // Any change rebuilds the view's grouping and sorting.
            get { return ( bool )GetValue( ShowCategoriesProperty ); }
            set { SetValue( ShowCategoriesProperty, value ); }
        }

        /// <summary>
        /// ShowCategories DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty ShowCategoriesProperty =
            DependencyProperty.Register( "ShowCategories", typeof( bool ), typeof( PropertyGrid ), new PropertyMetadata( true,
              ( s, e ) => ( ( PropertyGrid )s ).SetGroupAndSortDescriptions( ) ) );

        #endregion

        #region ShowHelpPanel

        /// <summary>
        /// Gets or sets whether the help panel is shown.
        /// </summary>
        [Browsable( true )]
        [Category( "PropertyGrid" )]
        [Description( "Specifies whether the help panel is shown." )]
        public bool ShowHelpPanel
        {
            get { return ( bool )GetValue( ShowHelpPanelProperty ); }
            set { SetValue( ShowHelpPanelProperty, value ); }
        }

        /// <summary>
        /// ShowHelpPanel DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty ShowHelpPanelProperty =
          DependencyProperty.Register( "ShowHelpPanel", typeof( bool ), typeof( PropertyGrid ), new PropertyMetadata( true ) );

        #endregion

        #region ShowReadOnlyProperties

        /// <summary>
        /// Gets or sets whether read-only properties are shown.
        /// </summary>
        [Browsable( true )]
        [Category( "PropertyGrid" )]
        [Description( "Specifies whether read-only properties are shown." )]
        public bool ShowReadOnlyProperties
        {
            // Any change reloads all properties. The default is false.
            get { return ( bool )GetValue( ShowReadOnlyPropertiesProperty ); }
            set { SetValue( ShowReadOnlyPropertiesProperty, value ); }
        }

        /// <summary>
        /// ShowReadOnlyProperties DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty ShowReadOnlyPropertiesProperty =
          DependencyProperty.Register( "ShowReadOnlyProperties", typeof( bool ), typeof( PropertyGrid ), new PropertyMetadata( ( s, e ) => ( ( PropertyGrid )s ).Properties.Load( ) ) );

        #endregion

        #region ShowSearchBox

        /// <summary>
        /// Gets or sets whether the search box is shown.
        /// </summary>
        [Category( "PropertyGrid" )]
        [Browsable( true )]
        [Description( "Specifies whether the search box is shown." )]
        public bool ShowSearchBox
        {
            // The default is false. A change adds or removes the search box and its separator on
            // the tool bar.
            get { return ( bool )GetValue( ShowSearchBoxProperty ); }
            set { SetValue( ShowSearchBoxProperty, value ); }
        }

        /// <summary>
        /// ShowSearchBox DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty ShowSearchBoxProperty =
            DependencyProperty.Register( "ShowSearchBox", typeof( bool ), typeof( PropertyGrid ), new PropertyMetadata( false, ( s, e ) => ( ( PropertyGrid )s ).HandleShowSearchBoxChanged( ( bool )e.NewValue ) ) );

        #endregion

        #region ShowSubProperties

        /// <summary>
        /// Gets or sets whether sub properties are included.
        /// </summary>
        [Browsable( true )]
        [Category( "PropertyGrid" )]
        [Description( "Specifies whether sub properties are included." )]
        public bool ShowSubProperties
        {
            // The default is true. Any change reloads all properties.
            get { return ( bool )GetValue( ShowSubPropertiesProperty ); }
            set { SetValue( ShowSubPropertiesProperty, value ); }
        }

        /// <summary>
        /// ShowSubProperties DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty ShowSubPropertiesProperty =
          DependencyProperty.Register( "ShowSubProperties", typeof( bool ), typeof( PropertyGrid ), new PropertyMetadata( true, ( s, e ) => ( ( PropertyGrid )s ).Properties.Load( ) ) );

        #endregion

        #region ShowToolTips

        /// <summary>
        /// Gets or sets whether the default tool tips should be shown.
        /// </summary>
        [Browsable( true )]
        [Description( "Specifies whether the default tool tips should be shown." )]
        [Category( "PropertyGrid" )]
        public bool ShowToolTips
        {
            get { return ( bool )GetValue( ShowToolTipsProperty ); }
            set { SetValue( ShowToolTipsProperty, value ); }
        }

        /// <summary>
        /// ShowToolTips DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty ShowToolTipsProperty =
          DependencyProperty.Register( "ShowToolTips", typeof( bool ), typeof( PropertyGrid ), new PropertyMetadata( true ) );

        #endregion

        #region ShowToolBar

        /// <summary>
        /// Gets or sets whether to show the tool bar.
        /// </summary>
        [Browsable( true )]
        [Description( "Specifies whether to show the tool bar.")]
        [Category( "PropertyGrid" )]
        public bool ShowToolBar
        {
            get { return ( bool )GetValue( ShowToolBarProperty ); }
            set { SetValue( ShowToolBarProperty, value ); }
        }

        /// <summary>
        /// ShowToolBar DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty ShowToolBarProperty =
          DependencyProperty.Register( "ShowToolBar", typeof( bool ), typeof( PropertyGrid ), new PropertyMetadata( true ) );

        #endregion

        #region UseBuiltInContextMenu

        /// <summary>
        /// Gets or sets whether to use the built-in context menu.
        /// </summary>
        [Browsable( true )]
        [Category( "PropertyGrid" )]
        [Description( "Specifies whether to use the built-in context menu." )]
        public bool UseBuiltInContextMenu
        {
            get { return ( bool )GetValue( UseBuiltInContextMenuProperty ); }
            set { SetValue( UseBuiltInContextMenuProperty, value ); }
        }

        /// <summary>
        /// UseBuiltInContextMenu DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty UseBuiltInContextMenuProperty =
          DependencyProperty.Register( "UseBuiltInContextMenu", typeof( bool ), typeof( PropertyGrid ), new PropertyMetadata( true ) );

        #endregion

        #region VisualStyle

        /// <summary>
        /// Gets or sets the visual style to use.
        /// </summary>
        [Browsable( true )]
        [Category( "PropertyGrid" )]
        [Description( "Specifies the Visual Style." )]
        public VisualStyle VisualStyle
        {
            // A change is passed to VisualStyleManager.SetVisualStyle. A locally set value also
            // makes UpdateVisualStyle merge the dictionary into this control's own resources.
            get { return ( VisualStyle )GetValue( VisualStyleProperty ); }
            set { SetValue( VisualStyleProperty, value ); }
        }

        /// <summary>
        /// VisualStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty VisualStyleProperty =
          DependencyProperty.Register( "VisualStyle", typeof( VisualStyle ), typeof( PropertyGrid ), new PropertyMetadata( VisualStyle.Default, ( s, e ) => VisualStyleManager.SetVisualStyle( s, ( VisualStyle )e.NewValue ) ) );

        
#endregion

        #region Internal Implementation

        /// <summary>
        /// On Template Applied.
        /// </summary>
        public override void OnApplyTemplate( )
        {
            base.OnApplyTemplate( );

            // Templated Parts.
            PropertyItemsControl = GetTemplateChild( "PropertyItemsControl" ) as PropertyGridItemsControl;
            // This falls back to the first descendant of the right type when the template has no
            // part with this name.
            if ( PropertyItemsControl == null )
            {
                PropertyItemsControl = this.GetFirstDescendent<PropertyGridItemsControl>( );
            }

            // We need to add it because Properties might access it when
            // checking if it is loaded.
            if ( ShowSearchBox )
                AddSearchBoxToToolbar( );

            // Grouping and sorting are set before the properties load, so the first display is
            // already ordered.
            SetGroupAndSortDescriptions( );

            // Load the properties now if already loaded, otherwise
            // when the Loaded event fires.
            if ( IsLoaded )
                EnsurePropertiesLoaded( );
            else
                Loaded += ( b, c ) => EnsurePropertiesLoaded( );

            // Applies the current style now, then re-evaluates it whenever VisualStyleManager
            // reports a change.
            UpdateVisualStyle( );
            VisualStyleManager.VisualStyleChanged.AddHandler( VisualStyleManager_VisualStyleChanged );
        }

        /// <summary>
        /// OnIsKeyboardFocusWithinChanged.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnIsKeyboardFocusWithinChanged( DependencyPropertyChangedEventArgs e )
        {
            base.OnIsKeyboardFocusWithinChanged( e );
            // A context menu opening inside the grid takes keyboard focus away from it.
            // OnContextMenuOpening raises the flag first, so that focus-lost change still leaves
            // IsActive true. The flag is consumed by the very next focus change, whatever its
            // value.
            IsActive = ( bool )e.NewValue || _IsContextMenuOpeningWithin;
            _IsContextMenuOpeningWithin = false;
        }

        /// <summary>
        /// OnContextMenuOpening.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnContextMenuOpening( ContextMenuEventArgs e )
        {
            base.OnContextMenuOpening( e );
            // This is set before the menu takes focus, so the following
            // OnIsKeyboardFocusWithinChanged keeps IsActive true. It is cleared there.
            _IsContextMenuOpeningWithin = true;
        }

        /// <summary>
        /// Raises the SelectedObjectChanged event.
        /// </summary>
        protected virtual void OnSelectedObjectChanged()
        {
            // Bubbles from this grid, so ancestors can handle it as well.
            var args = new RoutedEventArgs( SelectedObjectChangedEvent, this );
            RaiseEvent( args );
        }

        /// <summary>
        /// Raises the SelectedObjectsChanged event.
        /// </summary>
        protected virtual void OnSelectedObjectsChanged()
        {
            // Bubbles from this grid, so ancestors can handle it as well.
            var args = new RoutedEventArgs( SelectedObjectsChangedEvent, this );
            RaiseEvent( args );
        }

        /// <summary>
        /// Finds the PropertyGridItem template which corresponds to the supplied PropertyGridProperty.
        /// </summary>
        /// <param name="property">The property for which to find the container.</param>
        /// <returns>If the container has been generated then the PropertyGridItem, otherwise null</returns>
        public PropertyGridItem FindContainer( PropertyGridProperty property )
        {
            // Find the container.
            var container = PropertyItemsControl.ItemContainerGenerator.ContainerFromItem( property );
            // If still not found, try to find nested (we recursively call this method for every PropertyGridItem).
            if ( container == null )
            {
                // This falls back to searching inside each generated item, and each
                // PropertyGridItem repeats the search among its own children, so nested sub
                // properties are found too. The result is null when no container has been
                // generated for the property.
                foreach ( var item in GetPropertyGridItems( ) )
                {
                    container = item.FindContainer( property );
                    if ( container != null )
                        break;
                }
            }
            // A container of any other type also yields null.
            return container as PropertyGridItem;
        }

        /// <summary>
        /// Gets all the existing PropertyGridItem containers.
        /// </summary>
        /// <returns>A list of PropertyGridItem.</returns>
        public IEnumerable<PropertyGridItem> GetPropertyGridItems( )
        {
            // See if any containers have been generated.
            if ( PropertyItemsControl.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated )
            {
                // Loop and return the item one by one.
                for ( int i = 0; i < PropertyItemsControl.Items.Count; i++ )
                {
                    // Indices whose containers are not generated yield null and are skipped. The
                    // generator status is checked only when enumeration starts, not when this
                    // method is called.
                    var item = PropertyItemsControl.ItemContainerGenerator.ContainerFromIndex( i ) as PropertyGridItem;
                    if ( item != null )
                        yield return item;
                }
            }
        }

        /// <summary>
        /// Returns the container of the last item in the same category as reference, walking
        /// forward in Items order until the category changes. PropertyItemsControl must already be
        /// set.
        /// </summary>
        internal PropertyGridItem GetLastItemInCategory( PropertyGridItem reference )
        {
            // Sub properties always yield null.
            if ( reference.Property.IsSubProperty )
                return null;

            // If reference.Property is not in Items, IndexOf gives -1 and the scan starts at the
            // first item.
            var index = PropertyItemsControl.Items.IndexOf( reference.Property );
            var last = reference;
            while ( index < PropertyItemsControl.Items.Count - 1 )
            {
                // A container that has not been generated comes back null. last then becomes null
                // and is replaced by the next generated container in the same category, so the
                // result can be null when the trailing containers of the category are not
                // generated.
                var next = PropertyItemsControl.ItemContainerGenerator.ContainerFromIndex( index + 1 ) as PropertyGridItem;
                if ( next != null )
                {
                    if ( next.Property.Category != reference.Property.Category )
                        return last;
                }
                index++;
                last = next;
            }
            return last;
        }

        // We cannot rely on the Loaded event because the SelectedObject or SelectedObjects binding may not be set.
        void EnsurePropertiesLoaded( )
        {
            // Nothing loads while neither SelectedObject nor SelectedObjects is set.
            if ( SelectedObject != null || SelectedObjects != null )
            {
                Properties.Load( );

                if ( SelectedProperty == null )
                    SetInitialSelectedProperty( );
                else
                    // The handler is not set if SelectedProperty is set on PropertyGrid creation, so we need to set/call it manually.
                    HandleSelectedPropertyChanged( null, SelectedProperty );
            }
        }

        // Returns null if passed element is not a group item or there is no group item in visual parents.
        GroupItem IsGroupItem( UIElement element )
        {
            if ( element is GroupItem )
                return element as GroupItem;
            else if ( element.GetVisualParent<PropertyGridItem>( ) != null )
                return null; // If found non-group item, we stop searching (property name can consist of several group items).
            else
                return element.GetVisualParent<GroupItem>( );
        }

        void HandleCustomPropertyDefinitionsChanged( IList<PropertyDefinition> oldCustomDefinitions, IList<PropertyDefinition> newCustomDefinitions )
        {
            if ( oldCustomDefinitions != null )
            {
                var changed = oldCustomDefinitions as INotifyCollectionChanged;
                if ( changed != null )
                    changed.CollectionChanged -= HandleCustomPropertyDefinitionsCollectionChanged;

                // Dropping the field discards every definition, including ones added straight to
                // PropertyDefinitions. The next access creates a new empty collection, which is
                // then filled from the new list.
                _PropertyDefinitions = null;
            }

            if ( newCustomDefinitions != null )
            {
                // OfType skips null entries. When there was no old list the existing definitions
                // are kept, so definitions added directly before the first assignment survive it.
                foreach ( var definition in newCustomDefinitions.OfType<PropertyDefinition>( ) )
                {
                    PropertyDefinitions.Add( definition );
                }
                var changed = newCustomDefinitions as INotifyCollectionChanged;
                if ( changed != null )
                    changed.CollectionChanged += HandleCustomPropertyDefinitionsCollectionChanged;
            }
        }

        void HandleCustomPropertyDefinitionsCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
        {
            if ( e.Action == NotifyCollectionChangedAction.Add )
            {
                foreach ( var item in e.NewItems.OfType<PropertyDefinition>( ) )
                {
                    PropertyDefinitions.Add( item );
                }
            }
            else if ( e.Action == NotifyCollectionChangedAction.Remove )
            {
                foreach ( var item in e.OldItems.OfType<PropertyDefinition>( ) )
                {
                    PropertyDefinitions.Remove( item );
                }
            }
            else
            {
                // Any action other than Add or Remove (Reset, Replace or Move) passes the current
                // list as both old and new. The handler then unsubscribes, drops all definitions,
                // re-adds every entry and subscribes again, so the definitions are rebuilt from
                // the list's current content.
                HandleCustomPropertyDefinitionsChanged( CustomPropertyDefinitions, CustomPropertyDefinitions );
            }
        }

        void HandleFilterChanged( string oldFilter, string newFilter )
        {
            // The filter acts on the default view of Properties, which is shared by every binding
            // to Properties that does not create its own view.
            var defaultView = CollectionViewSource.GetDefaultView( Properties );

            if ( !string.IsNullOrWhiteSpace( newFilter ) )
            {
                // DoFilter reads Filter on every call, so the predicate is installed once and only
                // a refresh is needed when the text changes.
                if ( defaultView.Filter == null )
                    defaultView.Filter = DoFilter;
            }
            else
            {
                // Null, empty or whitespace-only text removes the predicate, so every property is
                // shown.
                defaultView.Filter = null;
            }

            // This is needed even when the predicate is unchanged, because the view does not
            // re-evaluate its items by itself.
            defaultView.Refresh( );
        }

        void HandleShowSearchBoxChanged( bool show )
        {
            if ( show )
            {
                AddSearchBoxToToolbar( );
            }
            else
            {
                RemoveSearchBoxFromToolBar( );
            }
        }

        void RemoveSearchBoxFromToolBar( )
        {
            var toolBar = ToolBarItems;
            if ( toolBar == null )
                return;

            // Items are matched by name. The names given in AddSearchBoxToToolbar must equal
            // SearchBoxSeparatorName and SearchBoxName, or these lookups find nothing.
            var separator = toolBar.OfType<Separator>( ).Where( t => t.Name == SearchBoxSeparatorName ).FirstOrDefault( );
            if ( separator != null ) toolBar.Remove( separator );

            var textBox = toolBar.OfType<TextBox>( ).Where( t => t.Name == SearchBoxName ).FirstOrDefault( );
            if ( textBox != null ) toolBar.Remove( textBox );
        }

        void AddSearchBoxToToolbar( )
        {
            var toolBar = ToolBarItems;
            if ( toolBar == null )
                return;

            // The name check keeps repeated calls, from OnApplyTemplate and from each
            // ShowSearchBox change, from adding a second box.
            var searchBox = toolBar.OfType<TextBox>( ).Where( t => t.Name == SearchBoxName ).FirstOrDefault( );
            // Search box is already created
            if ( searchBox != null )
                return;

            // The separator is added before the box, so it sits between the default buttons and
            // the search box. Its name must match SearchBoxSeparatorName.
            toolBar.Add( new Separator( ) { Name = "SearchBoxSeparator" } );

            // FindResource throws when SearchTextBoxStyleKey cannot be resolved from this element,
            // so the theme resources must be reachable when the search box is created.
            var textBox = new TextBox( )
            {
                Name = "SearchBox",
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Style = FindResource( SearchTextBoxStyleKey ) as Style
            };
            // Each keystroke sets Filter, which refreshes the view. The link is one-way: setting
            // Filter from code does not change the box's text.
            textBox.TextChanged += ( b, c ) => Filter = textBox.Text;
            toolBar.Add( textBox );
        }

        void CreateDefaultToolBarItems( )
        {
            // This is called from the ToolBarItems getter after the field has been set, so this
            // read returns the new collection instead of recursing.
            var bar = ToolBarItems;

            var radioCategory = new RadioButton( ) { GroupName = "SortBy", Content = CreateImage( CategoryToolBarButtonImageSource ) };
            // Only the category button is bound to ShowCategories. The alphabetical button takes
            // effect solely through the shared group name, by unchecking the category button.
            radioCategory.Bind( RadioButton.IsCheckedProperty, this, "ShowCategories" );
            var radioAlpha = new RadioButton( ) { GroupName = "SortBy", Content = CreateImage( AlphabeticalToolBarButtonImageSource ) };

            bar.Add( radioCategory );
            bar.Add( radioAlpha );
        }

        /// <summary>
        /// The url must be absolute, or the Uri constructor throws. The pack URIs below refer to
        /// images compiled into this assembly.
        /// </summary>
        static Image CreateImage( string url )
        {
            var image = new BitmapImage( );
            // BitmapImage properties can only be set between BeginInit and EndInit.
            image.BeginInit( );
            image.UriSource = new Uri( url, UriKind.Absolute );
            // Decoding at 16 pixels wide keeps the cached bitmap small. Stretch.None then draws it
            // at that decoded size.
            image.DecodePixelWidth = 16;
            image.EndInit( );

            var child = new Image
            {
                Source = image,
                Width = 16,
                Stretch = Stretch.None,
                SnapsToDevicePixels = true
            };
            return child;
        }

        void SetGroupAndSortDescriptions( )
        {
            // The descriptions are cleared first so that repeated calls, from OnApplyTemplate and
            // from each ShowCategories change, do not add duplicates.
            var defaultView = CollectionViewSource.GetDefaultView( Properties );
            defaultView.SortDescriptions.Clear( );
            defaultView.GroupDescriptions.Clear( );

            if ( defaultView != null )
            {
                // In category mode, rows are grouped by Category and the groups are ordered by
                // CategorySortString, then by SortString inside each group. Otherwise SortString
                // alone orders one flat list.
                if ( ShowCategories )
                {
                    defaultView.GroupDescriptions.Add( new PropertyGroupDescription( "Category" ) );
                    defaultView.SortDescriptions.Add( new SortDescription( "CategorySortString", ListSortDirection.Ascending ) );
                }
                defaultView.SortDescriptions.Add( new SortDescription( "SortString", ListSortDirection.Ascending ) );
            }
        }

        bool DoFilter( object value )
        {
            var property = ( PropertyGridProperty )value;

            var filter = Filter;

            // This follows the same rule as HandleFilterChanged: whitespace-only text hides
            // nothing.
            if ( string.IsNullOrWhiteSpace( filter ) )
                return true;

            // Properties without a display name always pass.
            if ( property.DisplayName == null )
                return true;

            // This is a case-insensitive ordinal substring match. For example, the filter "back"
            // matches both "Background" and "Fallback".
            return property.DisplayName.IndexOf( filter, StringComparison.OrdinalIgnoreCase ) >= 0;
        }

        void HandleSelectedObjectChanged( object oldValue, object newValue )
        {
            OnSelectedObjectChanged( );
            // This is deferred at Render priority, which runs after queued Normal and DataBind
            // work, so the selection is chosen once pending binding updates have been applied.
            // OnSelectedObjectChanged is raised first, so its handlers still see the previous
            // SelectedProperty.
            Dispatcher.BeginInvoke( DispatcherPriority.Render, ( Action )SetInitialSelectedProperty );
        }

        void HandleSelectedObjectsChanged( IEnumerable oldList, IEnumerable newList )
        {
            if ( oldList != null )
            {
                var oldChanged = oldList as INotifyCollectionChanged;
                // Unsubscribing from the old list stops its later changes from resetting the
                // selection of this grid.
                if ( oldChanged != null )
                    oldChanged.CollectionChanged -= HandleSelectedObjectsCollectionChanged;
            }

            if ( newList != null )
            {
                var newChanged = newList as INotifyCollectionChanged;
                if ( newChanged != null )
                    newChanged.CollectionChanged += HandleSelectedObjectsCollectionChanged;

                // Only a non-null list schedules a new selection. SelectedObjectsChanged below is
                // raised in both cases.
                Dispatcher.BeginInvoke( DispatcherPriority.Render, ( Action )SetInitialSelectedProperty );
            }

            OnSelectedObjectsChanged( );
        }

        void HandleSelectedObjectsCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
        {
            // Any change to the list, including a reorder, re-selects and raises
            // SelectedObjectsChanged.
            Dispatcher.BeginInvoke( DispatcherPriority.Render, ( Action )SetInitialSelectedProperty );
            OnSelectedObjectsChanged( );
        }

        /// <summary>
        /// Selects the initial selected property.
        /// </summary>
        void SetInitialSelectedProperty( )
        {
            // Selection order is: first the property with the same name as the current selection,
            // then Properties.DefaultProperty, then the first visible row. For example, with
            // "Width" selected on one object, assigning another object that also has "Width" keeps
            // that row selected. The result can be null, which clears the selection.
            PropertyGridProperty initialSelection = null;
            if ( SelectedProperty != null )
            {
                var property = Properties[ SelectedProperty.Name ];
                if ( property != null )
                {
                    initialSelection = property;
                }
            }
            if ( initialSelection == null )
            {
                initialSelection = Properties.DefaultProperty;
            }
            if ( initialSelection == null && PropertyItemsControl != null )
            {
                // Select the first visible item.
                initialSelection = PropertyItemsControl.FirstVisibleProperty;
            }

            // Assigning the instance that is already selected raises no change callback, so the
            // IsSelected flags are left as they are.
            SelectedProperty = initialSelection;
        }

        void HandlePropertyGridItemSelected( object sender, RoutedEventArgs e )
        {
            var container = ( PropertyGridItem )e.OriginalSource;
            // This runs before the equality check, so selecting the item that is already selected
            // still scrolls it into view.
            container.BringIntoView( );
            if ( SelectedProperty == container.Property )
                return;

            // Remove 'old' selection so we don't select multiple items.
            if ( SelectedProperty != null )
                SelectedProperty.IsSelected = false;

            SelectedProperty = container.Property;
        }

        void HandlePropertyGridItemUnselected( object sender, RoutedEventArgs e )
        {
            var container = ( PropertyGridItem )e.OriginalSource;
            // Only the current selection is cleared. An Unselected event from any other item
            // leaves SelectedProperty unchanged.
            if ( SelectedProperty == container.Property )
                SelectedProperty = null;
        }

        /// <summary>
        /// Keeps each property's IsSelected flag in step with SelectedProperty, whether the change
        /// came from the user, from code or from SetInitialSelectedProperty.
        /// </summary>
        void HandleSelectedPropertyChanged( PropertyGridProperty oldSelectedProperty, PropertyGridProperty newSelectedProperty )
        {
            if ( oldSelectedProperty != null )
                oldSelectedProperty.IsSelected = false;
            if ( newSelectedProperty != null )
                newSelectedProperty.IsSelected = true;
        }

        void VisualStyleManager_VisualStyleChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            UpdateVisualStyle( );
        }

        /// <summary>
        /// At most one style dictionary, held in VisualStyleDictionary, is merged at a time. It is
        /// removed before a dictionary of a different kind is added.
        /// </summary>
        void UpdateVisualStyle( )
        {
            FrameworkElement resourcesRoot;
            VisualStyle visualStyle;
            bool themeResources;
            // If a visual style has been set.
            if ( !DependencyExtensions.IsUnsetValue( VisualStyleProperty, this, true ) )
            {
                // This styles directly on this element and takes precedence.
                resourcesRoot = this;
                visualStyle = VisualStyle;
                // Use themed styles because it is what developers would expect.
                themeResources = true;
            }
            else
            {
                // Otherwise the style, and the element whose resources receive the dictionary,
                // both come from VisualStyleManager.
                visualStyle = VisualStyleManager.GetEffectiveVisualStyle( this, out resourcesRoot );
                themeResources = false;
            }

            // Default style; remove any visual style dictionary.
            if ( visualStyle == VisualStyle.Default )
            {
                ClearVisualStyleDictionary( resourcesRoot );
                return;
            }

            // All Office 2010 skins share one dictionary type, so switching between them only
            // changes SkinColor instead of rebuilding the resources.
            var colorScheme = VisualStyleManager.GetOffice2010SkinColor( visualStyle );
            if ( colorScheme != Office2010SkinColor.None )
            {
                // If the dictionary already exists, only its skin color needs updating.
                var existing = VisualStyleDictionary as PropertyGridOffice2010Style;
                if ( existing != null )
                {
                    existing.SkinColor = colorScheme;
                    return;
                }

                ClearVisualStyleDictionary( resourcesRoot );

                // Create the new dictionary and add it to the appropriate resources.
                VisualStyleDictionary = new PropertyGridOffice2010Style( colorScheme, themeResources );
                resourcesRoot.Resources.MergedDictionaries.Add( VisualStyleDictionary );
                return;
            }

            if ( visualStyle == VisualStyle.VisualStudio2010 )
            {
                var existing = VisualStyleDictionary as PropertyGridVS2010Style;
                // An existing VS2010 dictionary already matches, so nothing changes.
                if ( existing != null )
                    return;

                ClearVisualStyleDictionary( resourcesRoot );

                // Create the new dictionary and add it to the appropriate resources.
                VisualStyleDictionary = new PropertyGridVS2010Style( themeResources );
                resourcesRoot.Resources.MergedDictionaries.Add( VisualStyleDictionary );
                return;
            }

            // Any other style leaves no dictionary merged.
            ClearVisualStyleDictionary( resourcesRoot );
        }

        void ClearVisualStyleDictionary( FrameworkElement resourcesRoot )
        {
            if ( VisualStyleDictionary != null )
            {
                // The dictionary may sit in resourcesRoot or in this control's own resources, so
                // both are checked.
                if ( resourcesRoot != null && resourcesRoot.Resources.MergedDictionaries.Contains( VisualStyleDictionary ) )
                    resourcesRoot.Resources.MergedDictionaries.Remove( VisualStyleDictionary );
                else if ( this != resourcesRoot && Resources.MergedDictionaries.Contains( VisualStyleDictionary ) )
                    Resources.MergedDictionaries.Remove( VisualStyleDictionary );
                // This is reset even when the dictionary was found in neither place.
                VisualStyleDictionary = null;
            }
        }

        /// <summary>
        /// This is the merged dictionary this grid added for its visual style, or null when none is
        /// merged.
        /// </summary>
        internal ResourceDictionary VisualStyleDictionary { get; private set; }

        bool _IsContextMenuOpeningWithin;
        int _MaxSubPropertyLevel = 8;

        #region Keys

        // Theme style keys.
        /// <summary>
        /// Identifies the SearchString resource key.
        /// </summary>
        public static readonly ComponentResourceKey SearchStringKey = new ComponentResourceKey( typeof( PropertyGrid ), "SearchStringKey" );
        /// <summary>
        /// Identifies the ClearSearchString resource key.
        /// </summary>
        public static readonly ComponentResourceKey ClearSearchStringKey = new ComponentResourceKey( typeof( PropertyGrid ), "ClearSearchStringKey" );
        /// <summary>
        /// Identifies the InnerLeftMargin resource key.
        /// </summary>
        public static readonly ComponentResourceKey InnerLeftMarginKey = new ComponentResourceKey( typeof( PropertyGrid ), "InnerLeftMarginKey" );
        /// <summary>
        /// Identifies the InnerBorderBrush resource key.
        /// </summary>
        public static readonly ComponentResourceKey InnerBorderBrushKey = new ComponentResourceKey( typeof( PropertyGrid ), "InnerBorderBrushKey" );
        /// <summary>
        /// Identifies the PropertyItemsBorderThickness resource key.
        /// </summary>
        public static readonly ComponentResourceKey PropertyItemsBorderThicknessKey = new ComponentResourceKey( typeof( PropertyGrid ), "PropertyItemsBorderThicknessKey" );
        /// <summary>
        /// Identifies the ExpanderToggleButtonStyle resource key.
        /// </summary>
        public static readonly ComponentResourceKey ExpanderToggleButtonStyleKey = new ComponentResourceKey( typeof( PropertyGrid ), "ExpanderToggleButtonStyleKey" );
        /// <summary>
        /// Identifies the VerticalGridLineBrush resource key.
        /// </summary>
        public static readonly ComponentResourceKey VerticalGridLineBrushKey = new ComponentResourceKey( typeof( PropertyGrid ), "VerticalGridLineBrushKey" );
        /// <summary>
        /// Identifies the HorizontalGridLineBrush resource key.
        /// </summary>
        public static readonly ComponentResourceKey HorizontalGridLineBrushKey = new ComponentResourceKey( typeof( PropertyGrid ), "HorizontalGridLineBrushKey" );
        /// <summary>
        /// Identifies the CategoryHeaderBackground resource key.
        /// </summary>
        public static readonly ComponentResourceKey CategoryHeaderBackgroundKey = new ComponentResourceKey( typeof( PropertyGrid ), "CategoryHeaderBackgroundKey" );
        /// <summary>
        /// Identifies the LeftMarginBackground resource key.
        /// </summary>
        public static readonly ComponentResourceKey LeftMarginBackgroundKey = new ComponentResourceKey( typeof( PropertyGrid ), "LeftMarginBackgroundKey" );
        /// <summary>
        /// Identifies the CategoryHeaderPadding resource key.
        /// </summary>
        public static readonly ComponentResourceKey CategoryHeaderPaddingKey = new ComponentResourceKey( typeof( PropertyGrid ), "CategoryHeaderPaddingKey" );
        /// <summary>
        /// Identifies the CategoryHeaderForeground resource key.
        /// </summary>
        public static readonly ComponentResourceKey CategoryHeaderForegroundKey = new ComponentResourceKey( typeof( PropertyGrid ), "CategoryHeaderForegroundKey" );
        /// <summary>
        /// Identifies the CategoryGroupItemStyle resource key.
        /// </summary>
        public static readonly ComponentResourceKey CategoryGroupItemStyleKey = new ComponentResourceKey( typeof( PropertyGrid ), "CategoryGroupItemStyleKey" );
        /// <summary>
        /// Identifies the ToolBarBackground resource key.
        /// </summary>
        public static readonly ComponentResourceKey ToolBarBackgroundKey = new ComponentResourceKey( typeof( PropertyGrid ), "ToolBarBackgroundKey" );
        /// <summary>
        /// Identifies the ToolBarBorderThickness resource key.
        /// </summary>
        public static readonly ComponentResourceKey ToolBarBorderThicknessKey = new ComponentResourceKey( typeof( PropertyGrid ), "ToolBarBorderThicknessKey" );
        /// <summary>
        /// Identifies the ToolBarPadding resource key.
        /// </summary>
        public static readonly ComponentResourceKey ToolBarPaddingKey = new ComponentResourceKey( typeof( PropertyGrid ), "ToolBarPaddingKey" );
        /// <summary>
        /// Identifies the SearchTextBoxStyle resource key.
        /// </summary>
        public static readonly ComponentResourceKey SearchTextBoxStyleKey = new ComponentResourceKey( typeof( PropertyGrid ), "SearchTextBoxStyleKey" );
        /// <summary>
        /// Identifies the HelpPanelDataTemplate resource key.
        /// </summary>
        public static readonly ComponentResourceKey HelpPanelDataTemplateKey = new ComponentResourceKey( typeof( PropertyGrid ), "HelpPanelDataTemplateKey" );
        /// <summary>
        /// Identifies the HelpPanelBackground resource key.
        /// </summary>
        public static readonly ComponentResourceKey HelpPanelBackgroundKey = new ComponentResourceKey( typeof( PropertyGrid ), "HelpPanelBackgroundKey" );
        /// <summary>
        /// Identifies the HelpPanelBorderThickness resource key.
        /// </summary>
        public static readonly ComponentResourceKey HelpPanelBorderThicknessKey = new ComponentResourceKey( typeof( PropertyGrid ), "HelpPanelBorderThicknessKey" );
        /// <summary>
        /// Identifies the HelpPanelResizeThumbBackground resource key.
        /// </summary>
        public static readonly ComponentResourceKey HelpPanelResizeThumbBackgroundKey = new ComponentResourceKey( typeof( PropertyGrid ), "HelpPanelResizeThumbBackgroundKey" );
        /// <summary>
        /// Identifies the HelpPanelResizeThumbBorderBrush resource key.
        /// </summary>
        public static readonly ComponentResourceKey HelpPanelResizeThumbBorderBrushKey = new ComponentResourceKey( typeof( PropertyGrid ), "HelpPanelResizeThumbBorderBrushKey" );
        /// <summary>
        /// Identifies the HelpPanelResizeThumbBorderThickness resource key.
        /// </summary>
        public static readonly ComponentResourceKey HelpPanelResizeThumbBorderThicknessKey = new ComponentResourceKey( typeof( PropertyGrid ), "HelpPanelResizeThumbBorderThicknessKey" );
        /// <summary>
        /// Identifies the HelpPanelResizeThumbHeight resource key.
        /// </summary>
        public static readonly ComponentResourceKey HelpPanelResizeThumbHeightKey = new ComponentResourceKey( typeof( PropertyGrid ), "HelpPanelResizeThumbHeightKey" );
        /// <summary>
        /// Identifies the SelectionHighlightBrush resource key.
        /// </summary>
        public static readonly ComponentResourceKey SelectionHighlightBrushKey = new ComponentResourceKey( typeof( PropertyGrid ), "SelectionHighlightBrushKey" );
        /// <summary>
        /// Identifies the ScrollViewerStyle resource key.
        /// </summary>
        public static readonly ComponentResourceKey ScrollViewerStyleKey = new ComponentResourceKey( typeof( PropertyGrid ), "ScrollViewerStyleKey" );
        /// <summary>
        /// Identifies the CommonToggleButtonStyle resource key.
        /// </summary>
        public static readonly ComponentResourceKey CommonToggleButtonStyleKey = new ComponentResourceKey( typeof( PropertyGrid ), "CommonToggleButtonStyleKey" );

#endregion

        #region Events

        /// <summary>
        /// Identifies the SelectedObjectChanged routed event.
        /// </summary>
        public static readonly RoutedEvent SelectedObjectChangedEvent =
            EventManager.RegisterRoutedEvent( "SelectedObjectChanged", RoutingStrategy.Bubble, typeof( RoutedEventHandler ), typeof( PropertyGrid ) );

        /// <summary>
        /// Identifies the SelectedObjectsChanged routed event.
        /// </summary>
        public static readonly RoutedEvent SelectedObjectsChangedEvent =
            EventManager.RegisterRoutedEvent( "SelectedObjectsChanged", RoutingStrategy.Bubble, typeof( RoutedEventHandler ), typeof( PropertyGrid ) );

        #endregion

        /// <summary>
        /// Name of the search box.
        /// </summary>
        const string SearchBoxName = "SearchBox";
        /// <summary>
        /// Name of the  search box separator.
        /// </summary>
        const string SearchBoxSeparatorName = "SearchBoxSeparator";

        #region Yuk Hard Coded

        /// <summary>
        /// Category toolbar button image source.
        /// </summary>
        const string CategoryToolBarButtonImageSource = "pack://application:,,,/DevComponents.WPF.Controls;component/Themes/Images/CategorySort.png";
        /// <summary>
        /// "Alphabetical" toolbar button image source.
        /// </summary>
        const string AlphabeticalToolBarButtonImageSource = "pack://application:,,,/DevComponents.WPF.Controls;component/Themes/Images/AlphabeticalSort.png";

        #endregion
        #endregion
    }
}
