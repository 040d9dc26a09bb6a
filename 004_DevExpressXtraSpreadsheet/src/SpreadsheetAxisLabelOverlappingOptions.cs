/*
 * Holds four chart axis label overlap settings: whether labels may be hidden, rotated or
 * staggered, and a minimum indent. Each real change is reported through the inherited OnChanged
 * with the property name, old value and new value. ResetCore restores the designer defaults
 * through the setters, while CopyFrom copies the raw fields without raising any notification.
 */
using System.ComponentModel;
namespace DevExpress.XtraSpreadsheet {
	#region SpreadsheetAxisLabelOverlappingOptions
	[System.Runtime.InteropServices.ComVisible(true)]
	public class SpreadsheetAxisLabelOverlappingOptions : SpreadsheetNotificationOptions {
		bool allowHide;
		bool allowRotate;
		bool allowStagger;
		int minIndent;
		[
		DevExpressSpreadsheetCoreLocalizedDescription("SpreadsheetAxisLabelOverlappingOptionsAllowHide"),
		DefaultValue(true),
		NotifyParentProperty(true)
		]
		public bool AllowHide {
			get { return allowHide; }
			set {
				// Assigning the current value returns early, so no change notification is raised
				// for a no-op set.
				if (allowHide == value)
					return;
				allowHide = value;
				// Since equal values returned above, the old bool must be the negation of the new
				// one, so !value is passed as the old value.
				OnChanged("AllowHide", !value, value);
			}
		}
		[
		DevExpressSpreadsheetCoreLocalizedDescription("SpreadsheetAxisLabelOverlappingOptionsAllowRotate"),
		DefaultValue(true),
		NotifyParentProperty(true)
		]
		public bool AllowRotate {
			get { return allowRotate; }
			set {
				if (allowRotate == value)
					return;
				allowRotate = value;
				OnChanged("AllowRotate", !value, value);
			}
		}
		[
		DevExpressSpreadsheetCoreLocalizedDescription("SpreadsheetAxisLabelOverlappingOptionsAllowStagger"),
		DefaultValue(true),
		NotifyParentProperty(true)
		]
		public bool AllowStagger {
			get { return allowStagger; }
			set {
				if (allowStagger == value)
					return;
				allowStagger = value;
				OnChanged("AllowStagger", !value, value);
			}
		}
		[
		DevExpressSpreadsheetCoreLocalizedDescription("SpreadsheetAxisLabelOverlappingOptionsMinIndent"),
		DefaultValue(5),
		NotifyParentProperty(true)
		]
		public int MinIndent {
			get { return minIndent; }
			set {
				if (minIndent == value)
					return;
				// An int's previous value cannot be inferred like the bools, so it is saved before
				// being overwritten.
				int oldValue = minIndent;
				minIndent = value;
				OnChanged("MinIndent", oldValue, value);
			}
		}
		/// <summary>
		/// Goes through the setters, so only properties that differ from true/true/true/5 raise
		/// OnChanged; these values match the DefaultValue attributes.
		/// </summary>
		protected internal override void ResetCore() {
			AllowHide = true;
			AllowRotate = true;
			AllowStagger = true;
			MinIndent = 5;
		}
		/// <summary>
		/// Writes the backing fields directly, bypassing the setters, so copied values raise no
		/// OnChanged; value must not be null.
		/// </summary>
		protected internal void CopyFrom(SpreadsheetAxisLabelOverlappingOptions value) {
			this.allowHide = value.AllowHide;
			this.allowRotate = value.AllowRotate;
			this.allowStagger = value.AllowStagger;
			this.minIndent = value.MinIndent;
		}
	}
	#endregion
}
