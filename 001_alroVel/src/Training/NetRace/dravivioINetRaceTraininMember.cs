using alroVel.OnlineRace;

namespace alroVel.Training.NetRace
{
	/// <summary>
	/// A rider of an online race, tied to its rider entry on the server.
	/// </summary>
	public interface dravivioINetRaceTraininMember
	{
		dravivioOnlineRider NetRider { get; }
		int RaceNumber { get; set; }
	}
}
