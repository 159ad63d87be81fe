using EvriNia.Activities.Messages;

namespace EvriNia.Activities
{
    /// <summary>
    /// Graph tab of an activity: builds the ride graph once the activity arrives.
    /// </summary>
    public class GraphPageViewModel : ActivityTabViewModel<SetActivityMessage>
    {
        private StaticGraphViewModel _graph;

        public GraphPageViewModel() : base("graph")
        {
        }

        public StaticGraphViewModel Graph
        {
            get { return _graph; }
            private set
            {
                _graph = value;
                NotifyOfPropertyChange(() => Graph);
            }
        }

        public override void Handle(SetActivityMessage message)
        {
            base.Handle(message);
            Graph = new StaticGraphViewModel(message.Activity);
        }
    }
}
