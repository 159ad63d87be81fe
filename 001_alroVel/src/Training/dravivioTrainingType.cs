namespace alroVel.Training
{
	/// <summary>
	/// Kind of ride; sent to the cloud as "activitysourcetype" and, in lower case, as the
	/// sponsorship's "activitytype".
	/// </summary>
	public enum dravivioTrainingType
	{
		Unspecify = 0,
		FreeRide,
		Route,
		Workout,
		FTPTest,
		OnlineRace,
		Outdoor
	}

	public delegate void dravivioTrainingAction(dravivioTraining training);
}
