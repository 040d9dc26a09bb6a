/*
 * Five virtualizing modes, from none through standard and recycling variants.
 */
namespace DevComponents.WPF.Controls
{
    public enum VirtualizingMode
    {
        None,
        Standard,
        StandardCacheless,
        Recycling,
        RecyclingCacheless
    }
}
