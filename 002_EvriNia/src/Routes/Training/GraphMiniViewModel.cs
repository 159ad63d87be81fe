/*
 * Provides graph view models that present an activity's speed in the owner's unit system.
 * ReadSpeedData streams speed samples from ReadActivityData, treats each raw value as metres per
 * second, scales it to km/h and then converts it with UnitHelper for the owner's unit system.
 * SpeedUnit returns the matching symbol for the same unit system. GraphMiniViewModel reuses all of
 * this and only narrows the visible time window to 20 minutes with a ratio of 0.9.
 */
using System;
using System.Collections.Generic;
using alroVel;
using alroVel.Activity;
using alroVel.User;
using OxyPlot;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Training;

namespace EvriNia.Routes.Training
{
    public class GraphMiniViewModel : ProfileGraphViewModelBase
    {
        #region Variables
        public const int HEIGHT = 220;
        #endregion

        #region Properties
        #endregion

        #region Fields
        #endregion

        #region Constructor
        public GraphMiniViewModel(dravivioActivity activity)
            : base(activity)
        {
            _time.Visible = TimeSpan.FromMinutes(20);
            _time.Ratio = 0.9;
        }
        #endregion
    }

    public abstract class ProfileGraphViewModelBase : GraphViewModelBase
    {
        #region Properties
        public string SpeedUnit
        {
            get
            {
                return UnitHelper.GetUnitSymbol(UnitHelper.Quantity.SpeedKmph, _activity.Owner.UnitSystem);
            }
        }

        public IEnumerable<DataPoint> SpeedData
        {
            get
            {
                // Each read of SpeedData starts a new iterator, so every enumeration by a binding
                // reads the activity data again.
                return ReadSpeedData();
            }
        }
        #endregion

        #region Fields
        #endregion

        #region Constructor
        public ProfileGraphViewModelBase(dravivioActivity activity)
            : base(activity)
        {
        }
        #endregion

        #region 
        private IEnumerable<DataPoint> ReadSpeedData()
        {
            var unitSys = _activity.Owner.UnitSystem;

            foreach(var item in ReadActivityData(dravivioAttribute.Speed))
            {
                // Example: a raw sample of 10 becomes 36 km/h, and that value is then passed to
                // ConvertUnitFromMetric with the owner's unit system.
                var kmh = Convert.ToSingle(item.Y) * 3.6f;
                yield return new DataPoint(item.X, (double)UnitHelper.ConvertUnitFromMetric(UnitHelper.Quantity.SpeedKmph, kmh, unitSys));
            }
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
            // Uses an explicit cast, so attaching a view that is not a FrameworkElement throws
            // InvalidCastException.
            VTBind.EnsureLoading((System.Windows.FrameworkElement)view, this);
        }
        #endregion
    }
}
