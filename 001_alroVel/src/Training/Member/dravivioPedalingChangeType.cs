/*
 * The kinds of change that pedaling can trigger in a training member: none, pause, resume or stop.
 */
namespace alroVel.Training.Member
{
	public enum dravivioPedalingChangeType
	{
		None,
		AutoPause,
		AutoResume,
		AutoStop
	}
}
