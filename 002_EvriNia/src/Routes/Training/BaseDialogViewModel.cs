/*
 * Base for training dialogs: it holds a collapse flag that raises a property change on every set,
 * and it takes the event aggregator from the IoC container when constructed.
 */
using Caliburn.Micro;

namespace EvriNia.Routes.Training
{
    public class BaseDialogViewModel : ViewAware
    {
        protected bool _collapsePanel = false;

        protected readonly IEventAggregator messenger;

        public bool CollapsePanel
        {
            get { return _collapsePanel; }

            set
            {
                _collapsePanel = value;
                NotifyOfPropertyChange(() => CollapsePanel);
            }
        }

        public BaseDialogViewModel() : base()
        {
            messenger = IoC.Get<IEventAggregator>();
        }
    }
}
