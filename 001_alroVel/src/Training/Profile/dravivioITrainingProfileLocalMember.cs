namespace alroVel.Training.Profile
{
	/// <summary>
	/// The local rider on a route.
	/// </summary>
	public interface dravivioITrainingProfileLocalMember : dravivioITrainingProfileMember
	{
	}
}
