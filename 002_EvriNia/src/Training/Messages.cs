/*
 * Messages that ask training view models to start, optionally with warm-up, or to stop.
 */
namespace EvriNia.Training
{
	public class StopTrainingMessage
	{
		public StopTrainingMessage()
		{}
	}

	public class StartTrainingMessage
	{
		public bool WarmUp {get; private set;}

		public StartTrainingMessage(bool warmup = false)
		{
			WarmUp = warmup;
		}
	}
}
