/*
 * Immutable base for view messages, carrying the training view mode and whether stats are shown,
 * both fixed in the constructor and exposed read-only.
 */
namespace EvriNia.Training
{
	/// <summary>
	/// Base class of ViewMessages
	/// </summary>
	public abstract class ViewMessageBase
	{
		private readonly TrainingViewMode _mode;
		private readonly bool _showStats;
		#region Properties
		public TrainingViewMode Mode
		{
			get
			{
				return _mode;
			}
		}

		public bool ShowStats
		{
			get
			{
				return _showStats;
			}
		}
		#endregion
		public ViewMessageBase(TrainingViewMode mode, bool showStats)
		{
			_mode = mode;
			_showStats = showStats;
		}
	}
}
