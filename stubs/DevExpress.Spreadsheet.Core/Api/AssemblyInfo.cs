// Stand-in for DevExpress.Spreadsheet.Core: the options base's ResetCore is protected internal, overridden in 004.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DevExpress.XtraSpreadsheet")]
