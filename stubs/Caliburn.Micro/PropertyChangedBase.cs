// Stand-in for Caliburn.Micro (not the library's code): change notification base class and view-aware base.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Caliburn.Micro
{
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Unlike Caliburn.Micro, there is no IsNotifying switch here, so every call raises
        /// PropertyChanged when a handler is attached.
        /// </summary>
        public virtual void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null)
                Execute.OnUIThread(() => handler(this, new PropertyChangedEventArgs(propertyName)));
        }

        public void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        {
            var body = property.Body as UnaryExpression;
            var member = (MemberExpression)(body != null ? body.Operand : property.Body);
            NotifyOfPropertyChange(member.Member.Name);
        }

        /// <summary>Tells the bindings that every property changed.</summary>
        public void Refresh()
        {
            NotifyOfPropertyChange(string.Empty);
        }
    }

    public interface IViewAware
    {
        void AttachView(object view, object context = null);
        object GetView(object context = null);
    }

    /// <summary>A view model that keeps the views attached to it, one per context.</summary>
    public class ViewAware : PropertyChangedBase, IViewAware
    {
        private static readonly object DefaultContext = new object();
        private readonly Dictionary<object, WeakReference> _views = new Dictionary<object, WeakReference>();

        /// <summary>
        /// Unlike Caliburn.Micro, no ViewAttached event is raised and OnViewLoaded is never called;
        /// only OnViewAttached runs.
        /// </summary>
        public void AttachView(object view, object context = null)
        {
            _views[context ?? DefaultContext] = new WeakReference(view);
            OnViewAttached(view, context);
        }

        public virtual object GetView(object context = null)
        {
            WeakReference view;
            return _views.TryGetValue(context ?? DefaultContext, out view) ? view.Target : null;
        }

        protected virtual void OnViewAttached(object view, object context)
        {
        }
    }
}
