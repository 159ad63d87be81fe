using Caliburn.Micro;
using EvriNia.Activities.Messages;

namespace EvriNia.Activities
{
    /// <summary>
    /// A tab of the activity detail that only shows the data of its message: it asks for it by
    /// the tab's name once subscribed and keeps the answer in Data.
    /// </summary>
    public class ActivityTabViewModel<TMessage> : SubscribedViewModelBase, IHandle<TMessage> where TMessage : class
    {
        private readonly string _name;
        private TMessage _data;

        public ActivityTabViewModel(string name)
        {
            _name = name;
        }

        public TMessage Data
        {
            get { return _data; }
            private set
            {
                _data = value;
                NotifyOfPropertyChange(() => Data);
            }
        }

        protected override void DoSubscribe()
        {
            base.DoSubscribe();
            _messenger.PublishOnUIThread(new RequestContentMessage(_name));
        }

        public virtual void Handle(TMessage message)
        {
            Data = message;
        }
    }
}
