// Stand-in for Caliburn.Micro (not the library's code): the event aggregator that delivers messages to IHandle<T> subscribers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Caliburn.Micro
{
    /// <summary>Marker of a message subscriber.</summary>
    public interface IHandle
    {
    }

    public interface IHandle<TMessage> : IHandle
    {
        void Handle(TMessage message);
    }

    public interface IEventAggregator
    {
        void Subscribe(object subscriber);
        void Unsubscribe(object subscriber);
        void Publish(object message, Action<System.Action> marshal);
        void PublishOnUIThread(object message);
        void PublishOnCurrentThread(object message);
    }

    /// <summary>
    /// Keeps subscribers by weak reference; a message goes to every live subscriber that implements
    /// IHandle of the message's type, of one of its base types or of an interface it implements.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly List<WeakReference> _subscribers = new List<WeakReference>();

        public void Subscribe(object subscriber)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            lock (_subscribers)
            {
                if (_subscribers.Any(s => s.Target == subscriber)) return;
                _subscribers.Add(new WeakReference(subscriber));
            }
        }

        public void Unsubscribe(object subscriber)
        {
            lock (_subscribers)
                _subscribers.RemoveAll(s => s.Target == subscriber || !s.IsAlive);
        }

        /// <summary>Delivers on the UI thread, waiting for it when called from another thread.</summary>
        public void PublishOnUIThread(object message)
        {
            Publish(message, Execute.OnUIThread);
        }

        public void PublishOnCurrentThread(object message)
        {
            Publish(message, a => a());
        }

        public void Publish(object message, Action<System.Action> marshal)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            object[] targets;
            lock (_subscribers)
            {
                _subscribers.RemoveAll(s => !s.IsAlive);
                targets = _subscribers.Select(s => s.Target).Where(t => t != null).ToArray();
            }
            marshal(() =>
            {
                var messageType = message.GetType();
                foreach (var target in targets)
                {
                    foreach (var handled in target.GetType().GetInterfaces()
                        .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IHandle<>)))
                    {
                        var argType = handled.GetGenericArguments()[0];
                        if (argType.IsAssignableFrom(messageType))
                        {
                            try { handled.GetMethod("Handle").Invoke(target, new[] { message }); }
                            catch (TargetInvocationException e) { throw e.InnerException; }
                        }
                    }
                }
            });
        }
    }
}
