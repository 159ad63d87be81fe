/*
 * An empty message type whose type alone carries its meaning.
 */
namespace EvriNia.Settings.Bike {
	public class RefreshTrainerMessage
	{
	}
}
