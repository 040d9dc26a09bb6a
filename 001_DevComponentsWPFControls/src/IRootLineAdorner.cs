/*
 * Contract for adorners that can be attached and detached on demand.
 */
namespace DevComponents.WPF.Controls
{
    public interface IRootLineAdorner
    {
        void Attach();
        void Detatch();
    }
}
