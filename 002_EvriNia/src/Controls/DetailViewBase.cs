using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using EvriNia.Helper;

namespace EvriNia.Controls
{
    /// <summary>
    /// Asks an open detail panel to close (for example when its training starts).
    /// </summary>
    public class CloseDetailMessage
    {
    }

    /// <summary>
    /// A detail panel shown over a list below the clicked item, its pointer at the click.
    /// </summary>
    public class DetailViewBase : UserControl, IHandle<CloseDetailMessage>
    {
        public DetailViewBase()
        {
            Loaded += (s, e) => IoC.Get<IEventAggregator>().Subscribe(this);
            Unloaded += (s, e) => IoC.Get<IEventAggregator>().Unsubscribe(this);
        }

        protected void SetPointer(FrameworkElement pointer, Point pointerPosition)
        {
            var margin = Margin;
            margin.Top = pointerPosition.Y;
            Margin = margin;
            var pointerMargin = pointer.Margin;
            pointerMargin.Left = pointerPosition.X - pointer.Width / 2;
            pointer.Margin = pointerMargin;
        }

        public void Close()
        {
            this.RemoveFromParent();
        }

        public void Handle(CloseDetailMessage message)
        {
            Close();
        }
    }
}
