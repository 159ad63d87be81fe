/*
 * Turns an activity's recorded time series into plot points for power, heart rate and cadence, and
 * keeps the bound graph refreshing while the view is loaded. A DispatcherTimer, started in DoLoad
 * and stopped in DoUnload, resets its interval from the activity on each tick, copies the
 * activity's duration into the TimeShifter and bumps InvalidateFlag so the view re-reads the data.
 * MaxPower starts at the FTP plus a fixed offset. Enumerating PowerData raises it to the highest
 * power seen plus that offset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using alroVel;
using alroVel.Activity;
using EvriNia.Controls.Graph;

namespace EvriNia.Training
{
	public abstract class GraphViewModelBase : SubscribedViewModelBase
	{
		/// <summary>
		/// Added to the largest power value to form MaxPower; with FTP 250 and no higher reading,
		/// MaxPower is 270.
		/// </summary>
		public const double MaxPowerOffset = 20;

		protected readonly dravivioActivity _activity;
		protected readonly double _ftpPower;
		protected readonly TimeShifter _time;
		protected readonly System.Windows.Threading.DispatcherTimer _timer;

		protected virtual double DefaultMaxPower
		{
			get { return _ftpPower; }
		}

		/// <summary>
		/// Stays null until MaxPower is first read or a full PowerData enumeration sets it.
		/// </summary>
		private double? _maxPower;

		#region Binding properties

		public dravivioActivity Activity
		{
			get { return _activity; }
		}

		public double FtpPower
		{
			get { return _ftpPower; }
		}

		public TimeShifter Time
		{
			get { return _time; }
		}

		/// <summary>
		/// Top pwer values maximum. By default sets to the FTP.
		/// </summary>
		public double MaxPower
		{
			get
			{
				if (_maxPower == null)
					_maxPower = DefaultMaxPower + MaxPowerOffset;

				return _maxPower.Value;
			}
			private set
			{
				if (_maxPower != value)
				{
					_maxPower = value;
					NotifyOfPropertyChange("MaxPower");
				}
			}
		}

		/// <summary>
		/// Its value carries no meaning; each increment raises a change notification so bindings on
		/// it re-read the graph data.
		/// </summary>
		private int _invalidateFlag;
		public int InvalidateFlag
		{
			get { return _invalidateFlag; }
		}

		/// <summary>
		/// Returns power graph values
		/// </summary>
		public IEnumerable<OxyPlot.DataPoint> PowerData
		{
			get { return ReadPowerData(); }
		}

		/// <summary>
		/// Returns heart graph values
		/// </summary>
		public IEnumerable<OxyPlot.DataPoint> HeartData
		{
			get { return ReadActivityData(dravivioAttribute.HeartRate); }
		}

		/// <summary>
		/// Returns cadence graph values
		/// </summary>
		public IEnumerable<OxyPlot.DataPoint> CadenceData
		{
			get { return ReadActivityData(dravivioAttribute.Cadence); }
		}
		#endregion

		public GraphViewModelBase(dravivioActivity activity)
		{
			if (activity == null)
				throw new ArgumentNullException("activity");

			_activity = activity;
			_ftpPower = _activity.Statistic.UserFTP;

			_time = new TimeShifter();
			_time.Elapsed = _activity.Duration;

			_timer = new System.Windows.Threading.DispatcherTimer();
			_timer.Tick += timer_Tick;
		}

		/// <summary>
		/// Runs on the dispatcher thread, so the view can be invalidated directly from here.
		/// </summary>
		void timer_Tick(object sender, EventArgs e)
		{
			((System.Windows.Threading.DispatcherTimer)sender).SetInterval(_activity);

			if (_activity != null && _activity.Duration >= TimeSpan.Zero)
				_time.Elapsed = _activity.Duration;

			InvalidateView();
		}

		/// <summary>
		/// MaxPower is assigned only after the caller enumerates to the end, and never falls below
		/// DefaultMaxPower; FTP 200 with powers 180 and 310 gives 330.
		/// </summary>
		private IEnumerable<OxyPlot.DataPoint> ReadPowerData()
		{
			var maxPower = DefaultMaxPower;
			foreach (var point in ReadActivityData(dravivioAttribute.Power))
			{
				var value = point.Y;

				if (maxPower < value)
					maxPower = value;

				yield return point;
			}
			MaxPower = maxPower + MaxPowerOffset;
		}

		/// <summary>
		/// Yields nothing for a null activity or a missing series. Values are emitted in reverse
		/// order, with x in seconds from 0; an interval of 500 ms gives x = 0, 0.5, 1.0.
		/// </summary>
		protected IEnumerable<OxyPlot.DataPoint> ReadActivityData(dravivioAttribute attribute)
		{
			var activity = _activity;
			if (activity == null)
				yield break;

			var ts = activity.GetTimeseries(attribute);
			if (ts == null)
				yield break;

			double time = 0.0;
			double interval = TimeSpan.FromMilliseconds(ts.Interval).TotalSeconds;
			foreach (var value in ts.Values.Reverse())
			{
				yield return new OxyPlot.DataPoint(time, value);
				time += interval;
			}
		}

		/// <summary>
		/// The interval is set before Start so the first tick already uses the activity's timing.
		/// </summary>
		protected override void DoLoad()
		{
			base.DoLoad();
			_timer.SetInterval(_activity);
			_timer.Start();
		}

		protected override void DoUnload()
		{
			_timer.Stop();
			base.DoUnload();
		}

		public void InvalidateView()
		{
			_invalidateFlag++;
			NotifyOfPropertyChange(() => InvalidateFlag);
		}
	}
}
