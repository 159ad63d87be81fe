/*
 * A request and reply pair for a race's start time; the reply carries the training's local start
 * time.
 */
using System;

namespace EvriNia.OnlineRaces
{
	public class OnlineRaceStartRequestMessage
	{}

	public class OnlineRaceStartResponseMessage
	{
		public DateTime StartTime { get; private set; }
		public OnlineRaceStartResponseMessage(DateTime startTime)
		{
			StartTime = startTime;
		}
	}
}
