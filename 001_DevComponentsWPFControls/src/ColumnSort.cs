/*
 * Lists six column sort states, from none through secondary directions to unsortable.
 */
namespace DevComponents.WPF.Controls
{
    public enum ColumnSort
    {
        None,
        Ascending,
        Descending,
        SecondaryAscending,
        SecondaryDescending,
        Unsortable
    }
}
