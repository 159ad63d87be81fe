/*
 * Passes a training view mode and stats flag unchanged to ViewMessageBase.
 */
using Caliburn.Micro;

namespace EvriNia.Training
{
	public class SetViewMessage : ViewMessageBase
	{
		public SetViewMessage (TrainingViewMode mode, bool showStats): base (mode, showStats) { }
	}
}
