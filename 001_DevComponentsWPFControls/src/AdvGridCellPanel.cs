namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Cell panel of an AdvGrid row; it creates an AdvGridCell for each column.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public class AdvGridCellPanel : AdvCellPanel
    {
        protected override AdvCellControl CreateCell(ColumnDefinition cellDefinition)
        {
            return new AdvGridCell((AdvGridRow)ParentRow, cellDefinition);
        }
    }
}
