/*
 * Holds a target load and the rider's current load for one workout load type, and gives formatted
 * text and a comparison state for display. Each setter raises change notifications for the
 * computed properties that read the changed field, so bound views refresh them too. The load type
 * picks the display format, the tolerance used for comparison and a step size. A type outside the
 * four handled cases throws NotImplementedException.
 */
using System;
using Caliburn.Micro;
using alroVel.Workout;

namespace EvriNia.Controls
{
	public class LoadControlData : PropertyChangedBase
	{
	    /// <summary>
	    /// Step sizes per load type, returned by GetLoadOffset below.
	    /// </summary>
	    public const float _DefaultPowerOffset = 5;
		public const float _DefaultPowerWeightOffset = 0.1f;
		public const float _DefaultFTPOffset = 1;
	    public const float _DefaultSlopeOffset = 0.5f;
        public const float _MaxSlopeValue = 30;

		private dravivioWorkoutType _loadType;
        private double _targetLoad;
        private double _yourLoad;

		public dravivioWorkoutType LoadType
		{
			get => _loadType;
		    set
			{
				if (_loadType != value)
				{
					// Changing the type refreshes the text and state properties, since both
					// depend on it.
					_loadType = value;
					NotifyOfPropertyChange(() => LoadType);
					NotifyOfPropertyChange(() => TargetLoadText);
					NotifyOfPropertyChange(() => YourLoadText);
					NotifyOfPropertyChange(() => LoadState);
				}
			}
		}

		public double TargetLoad
		{
			get => _targetLoad;
		    set
			{
				if (_targetLoad != value)
				{
					_targetLoad = value;
					NotifyOfPropertyChange(nameof(TargetLoad));
					NotifyOfPropertyChange(() => TargetLoadText);
					NotifyOfPropertyChange(() => LoadState);
				}
			}
		}

		/// <summary>
		/// The format rounds for display, so with Power a target of 199.6 shows as "200 W" while
		/// the stored value keeps its fraction.
		/// </summary>
		public string TargetLoadText => string.Format(GetLoadFormat(), _targetLoad);
	    public double YourLoad
	    {
	        get => _yourLoad;
	        set
	        {
	            if (_yourLoad != value)
	            {
	                _yourLoad = value;
	                NotifyOfPropertyChange(nameof(YourLoad));
	                NotifyOfPropertyChange(() => YourLoadText);
	                NotifyOfPropertyChange(() => LoadState);
	            }
	        }
	    }

	    public string YourLoadText => string.Format(GetLoadFormat(), _yourLoad);
	    public LoadControlState LoadState
	    {
	        get
	        {
	            // A positive difference means the current load is above the target, a negative one
	            // below it.
	            var diff = _yourLoad - _targetLoad;

                // Example with Power, target 200: current 208 gives a difference of 8, within the
                // tolerance of 10, so Equal; current 185 gives -15, so Lesser; current 215 gives
                // 15, so Bigger.
                var isEqual = Math.Abs(diff) <= GetLoadTolerance();
	            if (isEqual)
	                return LoadControlState.Equal;

                if (diff < 0)
                    return LoadControlState.Lesser;

                return LoadControlState.Bigger;
	        }
	    }

		public string GetLoadFormat()
		{
			switch (_loadType)
			{
				case dravivioWorkoutType.Power:
					return "{0:0} W";

				case dravivioWorkoutType.PowerWeight:
					return "{0:0.0} W/Kg";

				case dravivioWorkoutType.FTP:
					return "{0:0} %";

				case dravivioWorkoutType.Slope:
					return "{0:0.0} %";

				default:
					// LoadTypeText and YourLoadText call this, so reading them with an unhandled
					// type also throws.
					throw new NotImplementedException(_loadType.ToString());
			}
		}

	    public float GetLoadTolerance()
	    {
            switch (_loadType)
            {
                case dravivioWorkoutType.Power:
                    return 10;

                case dravivioWorkoutType.PowerWeight:
                    return 0.3f;

                case dravivioWorkoutType.FTP:
                    return 3;

				// With zero tolerance, a slope counts as Equal only on an exact match.
				case dravivioWorkoutType.Slope:
					return 0;

                default:
                    // LoadState calls this, so reading it with an unhandled type throws as well.
                    throw new NotImplementedException(_loadType.ToString());
            }
        }

        public float GetLoadOffset()
	    {
		    switch (_loadType)
		    {
			    case dravivioWorkoutType.Power:
				    return _DefaultPowerOffset;

			    case dravivioWorkoutType.PowerWeight:
				    return _DefaultPowerWeightOffset;

			    case dravivioWorkoutType.FTP:
				    return _DefaultFTPOffset;

			    case dravivioWorkoutType.Slope:
				    return _DefaultSlopeOffset;

			    default:
				    throw new NotImplementedException(_loadType.ToString());
		    }
	    }
    }
}
