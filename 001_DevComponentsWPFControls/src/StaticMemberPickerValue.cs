/*
 * Holds one pickable entry (a value with its display name and name) and raises PropertyChanged
 * only when IsSelected really changes, so bound views can track selection.
 */
namespace DevComponents.WPF.Controls
{
	using System.ComponentModel;

	public class StaticMemberPickerValue : INotifyPropertyChanged
	{
		private bool _IsSelected;

		public object Value { get; set; }

		public string DisplayName { get; set; }

		public string Name { get; set; }

		public bool IsSelected
		{
			get { return _IsSelected; }
			set
			{
				// Equal assignments are skipped so no change notification fires when nothing
				// changed.
				if (value != _IsSelected)
				{
					_IsSelected = value;
					OnPropertyChanged("IsSelected");
				}
			}
		}

		private void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler changed = PropertyChanged;

			if (changed != null)
			{
				changed(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
