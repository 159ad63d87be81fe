using System;
using Caliburn.Micro;

namespace EvriNia.Training
{
	/// <summary>
	/// View model of Training menu
	/// </summary>
	public class TrainingMenuViewModel : SubscribedViewModelBase,
																		IHandle<ViewChangedMessage>
	{
		// Current viewmode set by user command
		private TrainingViewMode _viewMode;
		// Current display of stats set by user command
		private bool _showStats;
		// If video is available
		private bool _hasVideo;

		public TrainingViewMode ViewMode
		{
			get
			{
				return _viewMode;
			}
			set
			{
				// Setting the same value sends no SetViewMessage, so updates from
				// ViewChangedMessage do not echo back in a loop.
				if (_viewMode != value)
				{
					_viewMode = value;
					NotifyOfPropertyChange(() => ViewMode);
					SetView();
				}
			}
		}

		public bool ShowStats
		{
			get
			{
				return _showStats;
			}
			set
			{
				if (_showStats != value)
				{
					_showStats = value;
					NotifyOfPropertyChange(() => ShowStats);
					// Every change sends the mode and the stats flag together.
					SetView();
				}
			}
		}

		public bool HasVideo
		{
			get
			{
				return _hasVideo;
			}
			private set
			{
				if (_hasVideo != value)
				{
					_hasVideo = value;
					NotifyOfPropertyChange(() => HasVideo);
				}
			}
		}

		/// <summary>
		/// Sends the SetViewMessage
		/// </summary>
		private void SetView()
		{
			_messenger.PublishOnUIThread(new SetViewMessage(_viewMode, _showStats));
		}

		/// <summary>
		/// Sends a PauseTrainingMessage
		/// </summary>
		public void PauseTraining()
		{
			_messenger.PublishOnUIThread(new PauseTrainingMessage());
		}

		/// <summary>
		/// Sends a StopTrainingMessage
		/// </summary>
		public void StopTraining()
		{
			_messenger.PublishOnUIThread(new StopTrainingMessage());
		}

		#region Messages
		protected override void DoLoad()
		{
			base.DoLoad();
			// Asks the layout view for its current view once loaded; the reply comes back as a
			// ViewChangedMessage.
			_messenger.PublishOnUIThread(new GetViewMessage());
		}

		/// <summary>
		/// Handle a ViewChangedMessage
		/// </summary>
		/// <param name="message">The message to handle</param>
		public void Handle(ViewChangedMessage message)
		{
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}

			// These setters publish SetViewMessage only for values that really changed.
			ViewMode = message.Mode;
			ShowStats = message.ShowStats;
			HasVideo = message.HasVideo;
		}
		#endregion
	}
}
