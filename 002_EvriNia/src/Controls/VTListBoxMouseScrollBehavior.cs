/*
 * Stops an element from consuming mouse-wheel input itself by marking PreviewMouseWheel handled,
 * which also suppresses the matching bubbling MouseWheel for ordinary handlers inside it. It then
 * raises a fresh MouseWheel from the element, so the event bubbles to ancestors such as an outer
 * ScrollViewer.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace EvriNia.Controls
{
    public sealed class VTListBoxMouseScrollBehavior : Behavior<UIElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewMouseWheel += AssociatedObject_PreviewMouseWheel;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewMouseWheel -= AssociatedObject_PreviewMouseWheel;
            base.OnDetaching();
        }

        private void AssociatedObject_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
            var e2 = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                         {
                             RoutedEvent = UIElement.MouseWheelEvent
                         };
            AssociatedObject.RaiseEvent(e2);
        }
    }
}
