/*
 * A notification request carrying a level, content, permanence and the visual it came from, plus a
 * mutable Handled flag that NotificationControl sets once a control shows it. The factories fix
 * the level; Hide uses Level.None and is permanent by default, so a plain Hide clears even
 * permanent messages. The sender is turned into a Visual when the message is created.
 */
using Caliburn.Micro;
using alroVel;
using System;
using System.Windows;
using System.Windows.Media;

namespace EvriNia.Main
{
    public class NotificationMessage
    {
        private readonly NotificationControl.Level _level;
        private readonly object _content;
        private readonly bool _permanent;
        private readonly Visual _sender;
        
        public static NotificationMessage Info(object content, object sender = null, bool permanent = false)
        {
            return new NotificationMessage(NotificationControl.Level.Info, content, sender, permanent);
        }

        public static NotificationMessage Warn(object content, object sender = null, bool permanent = false)
        {
            return new NotificationMessage(NotificationControl.Level.Warn, content, sender, permanent);
        }

        public static NotificationMessage Error(object content, object sender = null, bool permanent = false)
        {
            return new NotificationMessage(NotificationControl.Level.Error, content, sender, permanent);
        }

        public static NotificationMessage Hide(object sender = null, bool permanent = true)
        {
            return new NotificationMessage(NotificationControl.Level.None, null, sender, permanent);
        }

        /// <summary>
        /// Accepts a Visual or the current view of an IViewAware; a view model without a view
        /// yields null, which NotificationControl treats as the main window, and any other non-null
        /// sender type throws InvalidOperationException.
        /// </summary>
        private static Visual GetVisual(object sender)
        {
            if(sender == null)
            {
                return null;
            }

            var visual = sender as Visual;
            if(visual != null)
            {
                return visual;
            }

            var viewAware = sender as IViewAware;
            if(viewAware != null)
            {
                visual = viewAware.GetView() as Visual;
                if (visual != null)
                {
                    return visual;
                }

                dravivioLogger.GetLogger(typeof(NotificationMessage)).ErrorFormat("IViewAware '{0}' does not provide its view.", sender.GetType());
                return null;
            }

            throw new InvalidOperationException("NotificationMessage cannot process ender type " + sender.GetType());
        }
        
        /// <summary>
        /// Here permanent defaults to false, unlike in the Hide factory.
        /// </summary>
        public NotificationMessage(NotificationControl.Level level, object content, object sender, bool permanent=false)
        {
            _level = level;
            _content = content;
            _permanent = permanent;

            _sender = GetVisual(sender);
        }

        public NotificationControl.Level Level
        {
            get { return _level; }
        }

        public object Content
        {
            get { return _content; }
        }

        public bool Permanent
        {
            get { return _permanent; }
        }

        public Visual Sender
        {
            get { return _sender; }
        }

        /// <summary>
        /// Set by the displaying control so other subscribed controls ignore the same message.
        /// </summary>
        public bool Handled { get; set; }
    }
}
