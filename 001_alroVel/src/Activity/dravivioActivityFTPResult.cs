/*
 * Plain result holder: a success flag with an old and a new integer value.
 */
namespace alroVel.Activity
{
	public class dravivioActivityFTPResult
	{
		public bool Success
		{
			get;
			set;
		}

		public int OldValue
		{
			get;
			set;
		}

		public int NewValue
		{
			get;
			set;
		}
	}
}
