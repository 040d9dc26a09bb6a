/*
 * Contract for a control that hosts columns: it sorts by a property path and exposes its presenter
 * and existing rows.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    public interface IColumnsHost
    {
        void SortByColumn(string path, ListSortDirection direction);

        ColumnsPresenter ColumnsPresenter { get; }

        IEnumerable<AdvRowControl> ExistingRows { get; }
    }
}
