namespace alroVel.Activity
{
	/// <summary>
	/// Sport ids of the cloud; the profile's default sport id is 8, the indoor bike.
	/// </summary>
	public enum dravivioSport
	{
		Unknown = 0,
		IndoorBike = 8
	}
}
