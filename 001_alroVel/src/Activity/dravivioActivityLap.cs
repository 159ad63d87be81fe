/*
 * A single lap of an activity: start and end time and distance as doubles, a name and a statistic.
 * Distance and Duration are derived as end minus start.
 */
using System;
using alroVel.Activity.Statistic;

namespace alroVel.Activity
{
	public class dravivioActivityLap
	{
		private double _startTime;
		private double _endTime;
		private double _startDistance;
		private double _endDistance;
		private String _name;
		private dravivioActivityStatistic _statisctic;

		public String Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public dravivioActivityStatistic Statistic
		{
			get { return _statisctic; }
			set { _statisctic = value; }
		}

		public double EndDistance
		{
			get { return _endDistance; }
			set { _endDistance = value; }
		}

		public double StartDistance
		{
			get { return _startDistance; }
			set { _startDistance = value; }
		}

		public double EndTime
		{
			get { return _endTime; }
			set { _endTime = value; }
		}

		public double StartTime
		{
			get { return _startTime; }
			set { _startTime = value; }
		}

		public double Distance
		{
			// Start 1000 and end 2500 give 1500; swapped values give a negative result.
			get { return _endDistance - _startDistance; }
		}

		public double Duration
		{
			get { return _endTime - _startTime; }
		}
	}
}
