namespace EvriNia.Training
{
	/// <summary>
	/// Message to get the current View from layout view
	/// </summary>
	public class GetViewMessage
	{
		/// <summary>
		/// Carries no data; the reply is a ViewChangedMessage.
		/// </summary>
		public GetViewMessage() { }
	}
}
