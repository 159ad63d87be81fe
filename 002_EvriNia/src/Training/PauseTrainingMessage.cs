namespace EvriNia.Training
{
	/// <summary>
	/// A message to pause training
	/// </summary>
	public class PauseTrainingMessage
	{
		/// <summary>
		/// Carries no data; receivers only react to its type.
		/// </summary>
		public PauseTrainingMessage() { }
	}
}
