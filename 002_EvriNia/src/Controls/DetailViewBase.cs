using System.Windows.Controls;

namespace EvriNia.Controls
{
    /// <summary>
    /// A detail shown over a list, next to the item it belongs to; closing takes it out of the
    /// panel that holds it.
    /// </summary>
    public class DetailViewBase : UserControl
    {
        public void Close()
        {
            var panel = Parent as Panel;
            if (panel != null)
                panel.Children.Remove(this);
        }
    }
}
