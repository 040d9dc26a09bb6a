namespace DevComponents.WPF.Controls
{
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Custom ListBox actually provides a very nice selection experience. This class attempts to recreate
	/// that behavior for use in other components that inherit ItemsControl.
	/// </summary>
	[DesignTimeVisible(false)]
	public class SelectableItemBox : ListBox
	{
		/// <summary>
		/// Each item is wrapped in a SelectableItem rather than a plain ListBoxItem, so items get
		/// the highlight and selection behaviour below.
		/// </summary>
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new SelectableItem();
		}
	}
}
