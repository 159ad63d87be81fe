/*
 * Supplies a WPF FrameworkElement as a read-only right bar.
 */
using System.Windows;

namespace EvriNia.Main
{
    public interface IHasRightBar
    {
        FrameworkElement RightBar { get; }
    }
}
