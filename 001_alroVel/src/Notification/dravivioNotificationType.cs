namespace alroVel.Notification
{
	/// <summary>
	/// Notification kinds by the server's "typeid"; other ids pass through as unnamed values.
	/// </summary>
	public enum dravivioNotificationType
	{
		Unknown = 0,
		NewFriend = 1
	}
}
