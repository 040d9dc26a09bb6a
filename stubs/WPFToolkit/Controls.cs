// Stand-in for the WPF Toolkit (WPFToolkit.dll, namespace Microsoft.Windows.Controls):
// the calendar and data grid that WPF now ships do the work.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/wpf/2008/toolkit", "Microsoft.Windows.Controls")]

namespace Microsoft.Windows.Controls
{
    public class Calendar : System.Windows.Controls.Calendar
    {
        /// <summary>The selected dates, read and changed through WPF's own collection.</summary>
        public new SelectedDatesCollection SelectedDates => new SelectedDatesCollection(base.SelectedDates);
    }

    public sealed class SelectedDatesCollection : Collection<DateTime>
    {
        internal SelectedDatesCollection(IList<DateTime> dates) : base(dates) { }
    }

    public class DataGrid : System.Windows.Controls.DataGrid { }

    public class DataGridTextColumn : System.Windows.Controls.DataGridTextColumn { }
}
