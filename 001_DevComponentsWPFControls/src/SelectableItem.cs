namespace DevComponents.WPF.Controls
{
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Automation.Peers;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Input;

	/// <summary>
	/// Custom ListBoxItem actually provides a very nice and intuitive selection experience. This class attempts
	/// to recreate that behavior for use in other components that inherit ItemsControl. Use it with SelectableItemBox.
	/// </summary>
	[DesignTimeVisible(false)]
	public class SelectableItem : ListBoxItem
	{
		public SelectableItem()
		{
			// Once the template is loaded, an item that starts out selected takes focus, so
			// keyboard input goes to the current selection.
			Loaded += (b, c) =>
			{
				if (IsSelected)
				{
					Focus();
				}
			};
		}

		/// <summary>
		/// To watch for highlighted change check the "Handled" event's argument .IsHighlighted property,
		/// which is concistent bahavior with the IsSelected property events.
		/// </summary>
		public event RoutedEventHandler IsHighlightedChanged
		{
			add { AddHandler(IsHighlightedChangedEvent, value); }
			remove { RemoveHandler(IsHighlightedChangedEvent, value); }
		}

		/// <summary>Identifies the <seealso cref="IsHighlightedChanged"/> event.</summary>
		public static readonly RoutedEvent IsHighlightedChangedEvent = EventManager.RegisterRoutedEvent("IsHighlightedChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SelectableItem));

		/// <summary>Identifies the IsHighlighted dependency property.</summary>
		public static readonly DependencyProperty IsHighlightedProperty = DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(SelectableItem),
			new PropertyMetadata(false, (s, e) => ((SelectableItem)s).HandleIsHighlightedChanged((bool)e.NewValue)));

		/// <summary>
		/// Gets or sets the highlight state of a <see cref="SelectableItem"/>.
		/// </summary>
		/// <value>
		/// <c>True</c> if the item is undergone action that would result in a selection if clicked; otherwise, <c>false</c>.
		/// </value>
		public bool IsHighlighted
		{
			get { return (bool)GetValue(IsHighlightedProperty); }
			// SetCurrentValue keeps any binding or style value on IsHighlighted in place, so
			// setting it here does not replace it with a local value.
			set { SetCurrentValue(IsHighlightedProperty, value); }
		}

		private ItemsControl _ParentItemsControl;

		/// <summary>
		/// When overridden in a derived class, is invoked whenever application code or internal processes (such as
		/// a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest
		/// terms, this means the method is called just before a UI element displays in an application. For more information,
		/// see Remarks.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The handler is attached to the nearest ItemsControl ancestor, so every sibling item
			// hears each highlight change that bubbles up. If no ancestor is found, this item
			// never clears its own highlight when a sibling is highlighted.
			_ParentItemsControl = this.GetVisualParent<ItemsControl>();

			if (_ParentItemsControl != null)
			{
				// A handler is added each time the template is applied and none is removed, so
				// reapplying the template attaches it again.
				_ParentItemsControl.AddHandler(IsHighlightedChangedEvent, new RoutedEventHandler(HandleSiblingIsHighlightedChanged));
			}
		}

		/// <summary>Gets the <see cref="ItemsControl"/> parent that owns this <see cref="SelectableItem"/>.</summary>
		/// <value>An instance of <see cref="ItemsControl"/> if the parent is the owner of this <see cref="SelectableItem"/>; otherwise null.</value>
		protected ItemsControl ParentItemsControl
		{
			get { return _ParentItemsControl; }
		}

		/// <summary>
		/// Called before the <see cref="E:System.Windows.UIElement.MouseLeftButtonUp" /> event occurs.
		/// </summary>
		/// <param name="e">The data for the event.</param>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			// A click on an item that is already selected is left unhandled and does not select it
			// again. The base handler is never called.
			if (!IsSelected)
			{
				e.Handled = true;
				IsSelected = true;
			}
		}

		/// <summary>
		/// Updates whether or not this item is highlighted based on if this item is the one that has been hovered over
		/// by the mouse.
		/// </summary>
		/// <param name="e">The <see cref="T:System.Windows.Input.MouseEventArgs" /> instance containing the event data.</param>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			if (!IsHighlighted)
			{
				IsHighlighted = true;
			}
		}

		/// <summary>
		/// Allows selection.
		/// </summary>
		/// <param name="e">The <see cref="T:System.Windows.Input.KeyEventArgs" /> instance containing the event data.</param>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// The condition reduces to Return or Space. Either key selects the item, and the event
			// is not marked handled.
			if ((!IsSelected && e.Key == Key.Return) || (e.Key == Key.Return || e.Key == Key.Space))
			{
				IsSelected = true;
			}
		}

		/// <summary>
		/// Occurs when this item receives focus.
		/// </summary>
		/// <param name="e">Event data for the event.</param>
		protected override void OnGotFocus(RoutedEventArgs e)
		{
			base.OnGotFocus(e);
			// Focus alone highlights the item, which then clears the highlight on its siblings
			// through the bubbling event.
			IsHighlighted = true;
		}

		/// <summary>
		/// When overridden in a derived class, is invoked whenever the <see cref="P:System.Windows.Controls.Primitives.Selector.IsSelected"/> property becomes true.
		/// </summary>
		/// <param name="e">The data for the <see cref="E:System.Windows.Controls.ListBoxItem.Selected"/> event.</param>
		protected override void OnSelected(RoutedEventArgs e)
		{
			base.OnSelected(e);
			this.IsHighlighted = true;
			// Selecting an item also moves focus to it, so selection set from code pulls focus as
			// well.
			Focus();
		}

		/// <summary>
		/// Called when the <see cref="IsHighlighted"/> property is changed.
		/// </summary>
		protected virtual void OnIsHighlightedChanged()
		{
			// The event carries no new value; handlers read IsHighlighted on the original source.
			var routedEventArgs = new RoutedEventArgs(IsHighlightedChangedEvent, this);
			RaiseEvent(routedEventArgs);
		}

		private void HandleIsHighlightedChanged(bool isHighlighted)
		{
			OnIsHighlightedChanged();
		}

		private void HandleSiblingIsHighlightedChanged(object sender, RoutedEventArgs e)
		{
			// The cast assumes only SelectableItem instances raise this event under the parent.
			// Any other source throws here.
			var sibling = (SelectableItem)e.OriginalSource;

			if (sibling == this)
			{
				// Don't concern ourselves with events this item raised
				return;
			}

			// Only one item stays highlighted at a time. When a sibling becomes highlighted, this
			// item gives up its highlight, and clearing it raises another event, which siblings
			// ignore because the source is not highlighted.
			if (sibling.IsHighlighted && IsHighlighted)
			{
				IsHighlighted = false;
			}
		}
	}
}
