/*
 * Contract for elements that report a header height used when stacking.
 */
namespace DevComponents.WPF.Controls
{
    public interface IProvideStackingSize
    {
        double HeaderHeight { get; }
    }
}
