namespace EvriNia.Training
{
	/// <summary>
	/// A message to transmit changed view
	/// </summary>
	public class ViewChangedMessage : ViewMessageBase
	{
		/// <summary>
		/// Only the reply carries this flag; requests from the menu do not.
		/// </summary>
		private readonly bool _hasVideo;

		public bool HasVideo
		{
			get
			{
				return _hasVideo;
			}
		}
		public ViewChangedMessage(TrainingViewMode mode, bool showStats, bool hasVideo)
			: base(mode, showStats)
		{
			_hasVideo = hasVideo;
		}
	}
}
