/*
 * Shows NotificationMessage content in a colored banner and decides which of several notification
 * controls displays each message. Every subscribed control receives a message; one that passes
 * CanDisplayHere shows it and sets Handled, so controls handling it later skip it. The choice
 * depends on where the control sits relative to the sender in the visual tree and window owner
 * chain, and messages without a sender go to the main window. Permanent messages survive
 * non-permanent hides and are cleared by the close button or a permanent hide.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Caliburn.Micro;

namespace EvriNia.Main
{
    /// <summary>
    /// Interaction logic for NotificationControl.xaml
    /// </summary>
    public partial class NotificationControl : IHandle<NotificationMessage>
    {
        /// <summary>
        /// None is never displayed; Show treats it as a hide request.
        /// </summary>
        public enum Level
        {
            None,
            Info,
            Warn,
            Error,
        }

        private readonly IEventAggregator _messenger;

        private NotificationMessage _message;

        public NotificationControl()
        {
            InitializeComponent();

            // In the designer no aggregator is resolved or subscribed.
            if(DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            _messenger = IoC.Get<IEventAggregator>();

            _messenger.Subscribe(this);

            Loaded += NotificationControl_Loaded;
            Unloaded += NotificationControl_Unloaded;
        }

        /// <summary>
        /// Re-subscribes after Unloaded removed the subscription, so a control put back into the
        /// tree receives messages again.
        /// </summary>
        private void NotificationControl_Loaded(object sender, RoutedEventArgs e)
        {
            _messenger.Subscribe(this);
        }

        private void NotificationControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _messenger.Unsubscribe(this);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Hide(true);
        }

        private bool CanDisplayHere(DependencyObject sender)
        {
            // Without a sender only a control inside the main window shows the message, or any
            // control while no main window exists.
            if (sender == null)
            {
                if(Application.Current.MainWindow == null)
                {
                    return true;
                }

                return this.IsDescendantOf(Application.Current.MainWindow);
            }

            if (this.IsDescendantOf(sender))
            {
                return true;
            }

            // Walks up from the sender, following a window's Owner instead of a visual parent, and
            // searches each ancestor's subtree depth first; the nearest ancestor holding a
            // notification control decides. Example: a dialog owned by the main window with no
            // control of its own reaches the main window and finds its control.
            foreach (DependencyObject parent in ReadParents(sender))
            {
                var nc = FindNotificationControl(parent);
                if (nc != null)
                {
                    return nc == this;
                }
            }

            return false;
        }

        private IEnumerable<DependencyObject> ReadParents(DependencyObject obj)
        {
            while(obj != null)
            {
                if (obj is Window)
                {
                    obj = ((Window)obj).Owner;
                }
                else
                {
                    obj = VisualTreeHelper.GetParent(obj);
                }

                if (obj == null)
                {
                    break;
                }

                yield return obj;
            }
        }

        private NotificationControl FindNotificationControl(DependencyObject parent)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for(int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is NotificationControl)
                {
                    return (NotificationControl)child;
                }
                else
                {
                    var nc = FindNotificationControl(child);
                    if(nc != null)
                    {
                        return nc;
                    }
                }
            }
            
            return null;
        }

        public void Show(NotificationMessage message)
        {
            if(message.Level == Level.None)
            {
                Hide(message.Permanent);
                return;
            }

            _message = message;

            content.Content = _message.Content;

            Visibility = Visibility.Visible;

            string resourceName = null;
            switch (message.Level)
            {
                case Level.Info:
                    resourceName = "VTBlueBrush";
                    break;
                case Level.Warn:
                    resourceName = "VTYellowBrush";
                    break;
                case Level.Error:
                    resourceName = "VTRedBrush";
                    break;
                default:
                    throw new InvalidEnumArgumentException("Unknown level=" + message.Level);
            }

            // FindResource throws when the brush key is missing from the resources.
            Background = FindResource(resourceName) as Brush;
        }

        public void Hide(bool permanent)
        {
            // The close button passes true, so the user can always dismiss a permanent message.
            if(!permanent && _message != null && _message.Permanent)
            {
                return;
            }

            _message = null;

            content.Content = null;

            Visibility = Visibility.Collapsed;
        }

        public void Handle(NotificationMessage message)
        {
            if(message.Handled)
            {
                return;
            }

            if (!CanDisplayHere(message.Sender))
            {
                return;
            }

            Show(message);
            message.Handled = true;
        }
    }
}
