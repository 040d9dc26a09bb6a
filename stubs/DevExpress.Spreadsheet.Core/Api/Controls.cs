// Stand-in for DevExpress.Spreadsheet.Core (localizer, options base, function dialog types, range trees), written
// from the callers in 004.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DevExpress.XtraSpreadsheet {
	public interface ISpreadsheetControl { }
	public enum SpreadsheetDecryptionError { PasswordRequired, WrongPassword, EncryptionTypeNotSupported }

	public class DevExpressSpreadsheetCoreLocalizedDescriptionAttribute : DescriptionAttribute {
		public DevExpressSpreadsheetCoreLocalizedDescriptionAttribute(string key) : base(key) { }
	}

	/// <summary>Options that tell their owner of each change.</summary>
	public abstract class SpreadsheetNotificationOptions {
		public event PropertyChangedEventHandler Changed;
		protected void OnChanged(string name, object oldValue, object newValue) {
			var handler = Changed;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(name));
		}
		public void Reset() {
			ResetCore();
		}
		protected internal abstract void ResetCore();
	}
}

namespace DevExpress.XtraSpreadsheet.Localization {
	public enum XtraSpreadsheetStringId {
		Msg_ErrorUseDeletedObject,
		Caption_FunctionArgumentAny,
		Caption_FunctionArgumentArray,
		Caption_FunctionArgumentLogical,
		Caption_FunctionArgumentNumber,
		Caption_FunctionArgumentReference,
		Caption_FunctionArgumentText
	}

	public static class XtraSpreadsheetLocalizer {
		static readonly Dictionary<XtraSpreadsheetStringId, string> strings = new Dictionary<XtraSpreadsheetStringId, string> {
			{ XtraSpreadsheetStringId.Msg_ErrorUseDeletedObject, "The object has been deleted." },
			{ XtraSpreadsheetStringId.Caption_FunctionArgumentAny, "any" },
			{ XtraSpreadsheetStringId.Caption_FunctionArgumentArray, "array" },
			{ XtraSpreadsheetStringId.Caption_FunctionArgumentLogical, "logical" },
			{ XtraSpreadsheetStringId.Caption_FunctionArgumentNumber, "number" },
			{ XtraSpreadsheetStringId.Caption_FunctionArgumentReference, "reference" },
			{ XtraSpreadsheetStringId.Caption_FunctionArgumentText, "text" },
		};
		public static string GetString(XtraSpreadsheetStringId id) {
			return strings[id];
		}
	}
}

namespace DevExpress.XtraSpreadsheet.Forms {
	public interface IReferenceEditViewModel { }
	public class FunctionArgumentViewModel { }
	public class FunctionPresentation { }
}

namespace DevExpress.XtraSpreadsheet.Design {
	public enum FakeParameterType { Any, Array, Logical, Number, Reference, Text }
}

namespace DevExpress.XtraSpreadsheet.Utils.Trees {
	public class NodeBase {
		public NodeBase(int columnIndex, int rowIndex, int width, int height) {
			ColumnIndex = columnIndex;
			RowIndex = rowIndex;
			LastColumnIndex = columnIndex + width - 1;
			LastRowIndex = rowIndex + height - 1;
		}
		public int ColumnIndex { get; private set; }
		public int RowIndex { get; private set; }
		public int LastColumnIndex { get; private set; }
		public int LastRowIndex { get; private set; }
	}

	public class Entry<T> : NodeBase {
		public Entry(int columnIndex, int rowIndex, int width, int height, T item) : base(columnIndex, rowIndex, width, height) {
			Item = item;
		}
		public T Item { get; private set; }
	}

	public interface IRTree2DModifier<T> {
		Entry<T> ModifyNode(Entry<T> node);
	}
}
