using Caliburn.Micro;
using EvriNia.Main;

namespace EvriNia
{
    /// <summary>
    /// Base of the view models bound to a view through VTBind: DoLoad runs when the view is
    /// loaded and DoUnload when it is unloaded, each once per change.
    /// </summary>
    public abstract class ViewModelBase : ViewAware
    {
        protected readonly IEventAggregator _messenger;

        protected ViewModelBase()
        {
            _messenger = IoC.Get<IEventAggregator>();
        }

        public bool IsLoaded { get; private set; }

        public void Load()
        {
            IsLoaded = true;
            DoLoad();
        }

        public void Unload()
        {
            if (!IsLoaded)
                return;
            IsLoaded = false;
            DoUnload();
        }

        protected virtual void DoLoad()
        {
        }

        protected virtual void DoUnload()
        {
        }

        /// <summary>
        /// Shows a notice in the notification area of this view model's view.
        /// </summary>
        protected void NotificationError(object content)
        {
            _messenger.PublishOnUIThread(NotificationMessage.Error(content, this));
        }

        protected void NotificationInfo(object content)
        {
            _messenger.PublishOnUIThread(NotificationMessage.Info(content, this));
        }

        public void NotificationWarn(object content)
        {
            _messenger.PublishOnUIThread(NotificationMessage.Warn(content, this));
        }

        /// <summary>
        /// Hides this view's notice; a permanent one stays.
        /// </summary>
        protected void NotificationHide()
        {
            _messenger.PublishOnUIThread(NotificationMessage.Hide(this, false));
        }

        /// <summary>Shows or hides the progress over the main content.</summary>
        protected void ProgressVisible(bool visible)
        {
            _messenger.PublishOnUIThread(visible ? MainProgressMessage.Show : MainProgressMessage.Hide);
        }
    }

    /// <summary>
    /// A view model that receives messages while its view is loaded.
    /// </summary>
    public abstract class SubscribedViewModelBase : ViewModelBase
    {
        protected override void DoLoad()
        {
            base.DoLoad();
            DoSubscribe();
        }

        protected override void DoUnload()
        {
            DoUnsubscribe();
            base.DoUnload();
        }

        protected virtual void DoSubscribe()
        {
            _messenger.Subscribe(this);
        }

        protected virtual void DoUnsubscribe()
        {
            _messenger.Unsubscribe(this);
        }
    }
}
