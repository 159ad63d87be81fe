/*
 * A request and reply pair: the request carries no data, and the reply hands back the net-race
 * training instance.
 */
using alroVel.Training.NetRace;

namespace EvriNia.OnlineRaces
{
	public class TrainingInstanceRequestMessage
	{ }

	public class TrainingInstanceResponseMessage
	{
		public dravivioTrainingNetRace Training { get; private set; }
		public TrainingInstanceResponseMessage(dravivioTrainingNetRace training)
		{
			Training = training;
		}
	}
}
