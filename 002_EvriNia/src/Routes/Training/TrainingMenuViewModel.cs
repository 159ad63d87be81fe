/*
 * Drives the training menu by mirroring the view state through the event aggregator. On load it
 * publishes a GetViewMessage. Each ViewChangedMessage it receives is copied into its properties.
 * Any real change to the view mode, detail, mini graph or elevation publishes a SetViewMessage
 * carrying all four current values. Pause and stop are published as parameterless messages.
 */
using System;
using Caliburn.Micro;
using EvriNia.Training;

namespace EvriNia.Routes.Training
{
    /// <summary>
    /// Published by the menu whenever one of its view properties changes; it carries the same four
    /// values as ViewChangedMessage but no pause flag.
    /// </summary>
    public class SetViewMessage : ViewMessageBase
    {
        public SetViewMessage(TrainingViewMode mode, DetailType detail, bool showMiniGraph, bool showElevation)
            : base(mode, detail, showMiniGraph, showElevation)
        {
        }
    }

    public class TrainingMenuViewModel : SubscribedViewModelBase, IHandle<ViewChangedMessage>
    {
        #region Variables
        private TrainingViewMode _viewMode;
        private DetailType _detail;
        private bool _showMiniGraph;
        private bool _showElevation;
        private bool _canPause;
        #endregion

        #region Properties
        public TrainingViewMode ViewMode
        {
            get
            {
                return _viewMode;
            }
            set
            {
                // The guard matters: without it, Handle assigning an unchanged value would still
                // publish a SetViewMessage.
                if(_viewMode != value)
                {
                    _viewMode = value;
                    NotifyOfPropertyChange(() => ViewMode);

                    SetView();
                }
            }
        }

        public DetailType Detail
        {
            get
            {
                return _detail;
            }
            set
            {
                if(_detail != value)
                {
                    _detail = value;
                    NotifyOfPropertyChange(() => Detail);

                    SetView();
                }
            }
        }

        public bool ShowMiniGraph
        {
            get
            {
                return _showMiniGraph;
            }
            set
            {
                if(_showMiniGraph != value)
                {
                    _showMiniGraph = value;
                    NotifyOfPropertyChange(() => ShowMiniGraph);

                    SetView();
                }
            }
        }

        public bool ShowElevation
        {
            get
            {
                return _showElevation;
            }
            set
            {
                if(_showElevation != value)
                {
                    _showElevation = value;
                    NotifyOfPropertyChange(() => ShowElevation);

                    SetView();
                }
            }
        }

        public bool CanPause
        {
            get
            {
                return _canPause;
            }
            // Private, so only Handle changes it, copying ViewChangedMessage.CanPause.
            private set
            {
                if(_canPause != value)
                {
                    _canPause = value;
                    NotifyOfPropertyChange(() => CanPause);
                }
            }
        }
        #endregion

        #region Fields
        #endregion

        #region 	  
        private void SetView()
        {
            _messenger.PublishOnUIThread(new SetViewMessage(_viewMode, _detail, _showMiniGraph, _showElevation));
        }

        public void PauseTraining()
        {
            _messenger.PublishOnUIThread(new PauseTrainingMessage());
        }

        public void StopTraining()
        {
            _messenger.PublishOnUIThread(new StopTrainingMessage());
        }

        protected override void DoLoad()
        {
            base.DoLoad();

            // Sent after base loading; the menu's fields keep their defaults until a
            // ViewChangedMessage reaches Handle.
            _messenger.PublishOnUIThread(new GetViewMessage());
        }
        #endregion

        #region 
        public void Handle(ViewChangedMessage message)
        {
            if(message == null)
            {
                throw new ArgumentNullException("message");
            }

            // Each changed property publishes its own SetViewMessage. If an incoming message
            // differs in mode and detail, two are published, and the first pairs the new mode with
            // the old detail.
            ViewMode = message.Mode;
            Detail = message.Detail;
            ShowMiniGraph = message.ShowMiniGraph;
            ShowElevation = message.ShowElevation;
            CanPause = message.CanPause;
        }
        #endregion
    }
}
