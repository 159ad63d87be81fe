/*
 * Base WPF user control with a bindable Compact flag, registered as a dependency property so
 * derived panels can bind to it or be styled by it.
 */
namespace EvriNia.Training.CurrentDataPanel
{
    using System.Windows;
    using System.Windows.Controls;

    public class CompactUserControl : UserControl
    {
        public static readonly DependencyProperty CompactProperty = DependencyProperty.Register("Compact", typeof(bool), typeof(CompactUserControl));

        public bool Compact
        {
            get { return (bool)GetValue(CompactProperty); }
            set { SetValue(CompactProperty, value); }
        }
    }
}
