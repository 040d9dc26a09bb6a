/*
 * Part of the function-arguments view model that holds its state fields and builds localized
 * captions for parameter types from the spreadsheet localizer.
 */
namespace DevExpress.XtraSpreadsheet.Forms {
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Text;
	using System.ComponentModel;
	using DevExpress.Spreadsheet;
	using DevExpress.Office;
	using DevExpress.Office.Mvvm;
	using DevExpress.XtraSpreadsheet.Design;
	using DevExpress.XtraSpreadsheet.Model;
	using DevExpress.XtraSpreadsheet.Model.Parsing;
	using DevExpress.XtraSpreadsheet.Utils;
	using DevExpress.XtraSpreadsheet.Localization;
	public partial class FunctionArgumentsViewModel : ViewModelBase, IReferenceEditViewModel, INotifyPropertyChanged {
		int lockUpdate;
		readonly ObservableCollection<FunctionArgumentViewModel> arguments;
		string formulaBody;
		/// <summary>
		/// Being readonly, originalFormulaBody can be set only during construction, while
		/// formulaBody can be reassigned later.
		/// </summary>
		readonly string originalFormulaBody;
		int selectionStart;
		int selectionLength;
		string noArgumentsMessage;
		readonly ISpreadsheetControl control;
		readonly FormulaParser formulaParser;
		FunctionPresentation currentFunctionPresentation;
		Function currentFunction;
		EventHandler onUpdated;
		/// <summary>
		/// Creates a new dictionary on each call, with one entry for each of six parameter types,
		/// so captions reflect the localizer's strings at call time; a type not added here has no
		/// entry, and reading it by indexer throws KeyNotFoundException.
		/// </summary>
		static Dictionary<FakeParameterType, string> GetParametersTypeString() {
			Dictionary<FakeParameterType, string> dictionary = new Dictionary<FakeParameterType, string>();
			dictionary.Add(FakeParameterType.Any, GetLocalizedString(XtraSpreadsheetStringId.Caption_FunctionArgumentAny));
			dictionary.Add(FakeParameterType.Array, GetLocalizedString(XtraSpreadsheetStringId.Caption_FunctionArgumentArray));
			dictionary.Add(FakeParameterType.Logical, GetLocalizedString(XtraSpreadsheetStringId.Caption_FunctionArgumentLogical));
			dictionary.Add(FakeParameterType.Number, GetLocalizedString(XtraSpreadsheetStringId.Caption_FunctionArgumentNumber));
			dictionary.Add(FakeParameterType.Reference, GetLocalizedString(XtraSpreadsheetStringId.Caption_FunctionArgumentReference));
			dictionary.Add(FakeParameterType.Text, GetLocalizedString(XtraSpreadsheetStringId.Caption_FunctionArgumentText));
			return dictionary;
		}
		/// <summary>
		/// Sends every caption above through the same localizer lookup.
		/// </summary>
		static string GetLocalizedString(XtraSpreadsheetStringId id) {
			return XtraSpreadsheetLocalizer.GetString(id);
		}
	}
}
