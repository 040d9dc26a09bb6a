using System;
using System.Windows;
using System.Windows.Threading;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Drop handler of the column headers: a column dragged by its header can be dropped between
    /// the headers of its own collection, which moves it there, when the collection allows
    /// reordering.
    /// </summary>
    public class ColumnsPresenterDropHandler : ItemsControlDropHandler
    {
        private ColumnsPresenter ColumnsPresenter
        {
            get { return (ColumnsPresenter)DropTarget; }
        }

        protected internal override bool CanDrop(Point mousePosition)
        {
            ColumnDefinitionCollection columns = ColumnsPresenter.ColumnDefinitions;
            ColumnDefinition column = Data as ColumnDefinition;
            if (columns == null || column == null || !columns.AllowColumnReorder || !columns.Contains(column))
                return false;
            return base.CanDrop(mousePosition);
        }

        protected override void DoDrop(Point mousePosition)
        {
            ColumnsPresenter presenter = ColumnsPresenter;
            base.DoDrop(mousePosition);
            // The moved column gets a new header presenter; the widths are set again once it exists.
            presenter.Dispatcher.BeginInvoke(new Action(() => presenter.ColumnDefinitions.SetColumnWidths(presenter.ColumnsHost)), DispatcherPriority.ContextIdle);
        }
    }
}
