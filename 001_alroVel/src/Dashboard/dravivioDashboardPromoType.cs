namespace alroVel.Dashboard
{
	/// <summary>
	/// Promo kinds by the server's "type" string (parsed ignoring case).
	/// </summary>
	public enum dravivioDashboardPromoType
	{
		Unknown,
		InAppRoute,
		InAppWorkout
	}
}
