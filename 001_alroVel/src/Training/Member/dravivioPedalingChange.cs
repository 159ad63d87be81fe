/*
 * Holds one pedalling event: the kind of change and whether the rider was pedalling when it fired.
 */
namespace alroVel.Training.Member
{
    public class dravivioPedalingChange
    {
		public dravivioPedalingChange(dravivioPedalingChangeType changeType, bool isPedaling)
		{
			ChangeType = changeType;
			IsPedaling = isPedaling;
		}

		public bool IsPedaling { get; private set;}
        public dravivioPedalingChangeType ChangeType { get; private set;}
    }
}
