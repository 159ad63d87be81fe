using System;

namespace alroVel.OnlineRace
{
	/// <summary>
	/// Race states as the server names them (parsed ignoring case).
	/// </summary>
	public enum dravivioOnlineRaceStatus
	{
		Entering,
		Running,
		Finished,
		Closed
	}

	/// <summary>
	/// Rider states; the server spells Registered "registred" (see dravivioOnlineRiderStatusConverter).
	/// </summary>
	public enum dravivioOnlineRiderStatus
	{
		Registered,
		Waiting,
		Running,
		Finished,
		DNF,
		DNS
	}

	/// <summary>
	/// Trainer kinds a race admits, as bit flags ("devicefilter").
	/// </summary>
	[Flags]
	public enum dravivioOnlineRaceDeviceFilter
	{
		None = 0,
		PowerToSpeed = 1,
		SpeedToPower = 2
	}
}
