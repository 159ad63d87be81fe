namespace alroVel.Activity
{
	/// <summary>
	/// Life of an activity: recorded, waiting for upload, uploaded and processed by the server.
	/// </summary>
	public enum dravivioActivityState
	{
		Recording = 0,
		Import,
		Importing,
		Finished,
		Error,
		Unknow
	}
}
