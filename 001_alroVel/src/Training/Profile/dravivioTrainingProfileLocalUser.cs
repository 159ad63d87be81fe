/*
 * Simulates the local rider's ride along a route. On each training tick it moves the rider forward
 * by speed times elapsed seconds, stops at the route length and raises onFinish there, and looks
 * up position, altitude and slope at the new distance. From measured power, rider and bike weight,
 * and slope it derives a simulated speed, and it sends the slope to the trainer as resistance.
 * Recorded values get position and route distance placed in front. A finished race-mode ride that
 * covers the full length is marked as a race record. The constructors pick a starting gear from
 * the first 200 distance units of the route.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace alroVel.Training.Profile
{
  using alroVel.Activity;
  using alroVel.Device;
  using alroVel.Route;
  using alroVel.Route.RoutePoint;
  using alroVel.Training.Member;
  using alroVel.User;
  using alroVel.User.Bike;

  public class dravivioTrainingProfileLocalUser : dravivioTrainingLocalUser, dravivioITrainingProfileLocalMember
  {
    /// <summary>
    /// Only altitude gains are added; descents are never subtracted.
    /// </summary>
    double _climbed = 0;

    /// <summary>
    /// The speed is divided by 3.6 before it is compared with _speed, so 2 km/h becomes about 0.56
    /// per second.
    /// </summary>
    const float AUTOPAUSE_SPEED_IN_KPH = 2.0f;

    public dravivioTrainingProfileLocalUser(dravivioTrainingProfile training, dravivioUser user, dravivioBike bike, dravivioActivityManager activityManager) :
      base(training, user, bike, activityManager)
    {
      SetInitialGear();      
    }

    public dravivioTrainingProfileLocalUser(dravivioTrainingProfile training, dravivioUser user, dravivioBike bike, dravivioActivity activity) :
      base(training, user, bike, activity)
    {
      SetInitialGear();
    }

    protected double _latitude, _longitude;
    /// <summary>
    /// double.MinValue means "no altitude yet". The first update only seeds _lastAlt, so no climb
    /// is counted from this value.
    /// </summary>
    double _lastAlt = double.MinValue;
    protected double _altitude = double.MinValue;
    protected double _distance;
    double _slope;
    /// <summary>
    /// Seconds ridden on the route while the training is started. The tick that crosses the route
    /// end is counted only up to the exact moment of crossing.
    /// </summary>
    double _elapsedDuration;
    protected int _raceNumber = 0;

    /// <summary>
    /// Factor applied to the slope sent to the trainer outside race mode.
    /// </summary>
    float _realityMode = 1;

    public virtual int RaceNumber
    {
      get
      {
        return _raceNumber;
      }
      set
      {
        _raceNumber = value;
        OnPropertyChanged("RaceNumber");
      }
    }

    public double Distance
    {
      get
      { return _distance; }
    }

    public double Slope
    {
      get
      { return _slope; }
    }

    public double Altitude
    {
      get { return _altitude; }
    }

    public double Longitude
    {
      get { return _longitude; }
    }

    public double Latitude
    {
      get { return _latitude; }
    }

    public double Climbed
    {
      get { return _climbed; }
    }

    public float RealityMode
    {
      get
      {
        return _realityMode;
      }
      set
      {
        // The value is kept between 0.2 and 2.0: 3 becomes 2.0, 0.1 becomes 0.2, and 1 leaves the
        // route slope unchanged.
        _realityMode = Math.Min(2.0f, Math.Max(0.2f, value));
      }
    }

    /// <summary>
    /// The activity gets a race record only in race mode and only if its float distance equals the
    /// route length exactly. OldFormula is true exactly when the trainer runs in SpeedToPower mode.
    /// </summary>
    protected override void training_TrainingFinished(dravivioTraining training)
    {
      mainActivity.Distance = (float)ElapsedDistance;
      if ((mainActivity.Distance == ProfileTraining.Route.OverView.Length) && (ProfileTraining.RaceMode))
      {
        mainActivity.RaceRecord = true;
        if (trainer.ControlType != dravivioDeviceTrainerMode.SpeedToPower)
          mainActivity.OldFormula = false;
        else
          mainActivity.OldFormula = true;
      }

      base.training_TrainingFinished(training);
    }

    protected override void training_WarmUpStarted(dravivioTraining training)
    {
      if (DeviceContoroller != null)
        DeviceContoroller.TrainingDisplayText = string.Format("{0} - warmup", ProfileTraining.Route.OverView.Name);

      base.training_WarmUpStarted(training);
      warmUpActivity.SetVirtualRouteIdSafe(ProfileTraining.Route.Id);
      warmUpActivity.ActivityName = string.Format("{0} {1}", ProfileTraining.Route.OverView.Name, "warm-up");
    }

    protected override void training_TrainingStarted(dravivioTraining training)
    {
      if (DeviceContoroller != null)
        DeviceContoroller.TrainingDisplayText = string.Format("{0}", ProfileTraining.Route.OverView.Name);

      base.training_TrainingStarted(training);
      // While warm-up is active, the main activity is not tagged with the route here.
      if (!training.WarmUpActive)
      {
        mainActivity.SetVirtualRouteIdSafe(ProfileTraining.Route.Id);
        mainActivity.ActivityName = ProfileTraining.Route.OverView.Name;
        mainActivity.TrainingType = dravivioTrainingType.Route;
      }
    }

    /// <summary>
    /// Each segment contributes its length, cut off at distance 200, times its slope. The sum is
    /// then divided by 200 and by 100, the same /100 that TrainingChanged uses before
    /// GetSpeedFromWat. For example, points at 0, 100 (slope 2) and 300 (slope 4) give 100·2 +
    /// 100·4 = 600, then 3, then 0.03. The speed for 150 W at that slope is divided by the wheel
    /// perimeter and by 1.5 to get the target gear ratio. With fewer than two points the target
    /// stays 0.
    /// </summary>
    private void SetInitialGear()
    {
      float gearValue = 0;

      if (ProfileTraining.Route.GeometryPoints.Count >= 2)
      {
        double targetSum = 0;
        double startDist = 0;
        double startAlt = ProfileTraining.Route.GeometryPoints[0].Altitude;
        foreach (dravivioRouteGeometryPoint point in ProfileTraining.Route.GeometryPoints)
        {
          // Skipping the first point and any point at the same distance as the previous one avoids
          // zero-length segments.
          if (point == ProfileTraining.Route.GeometryPoints[0])
            continue;
          if (point.Distance == startDist)
            continue;
          targetSum += ((Math.Min(point.Distance, 200) - startDist) * dravivioRouteMath.GetSlopeValue(startDist, point.Distance, startAlt, point.Altitude));
          startDist = point.Distance;
          startAlt = point.Altitude;
          if (point.Distance >= 200)
            break;
        }

        // The sum is divided by 200 even if the route ends before 200.
        targetSum /= 200;
        targetSum /= 100;
        gearValue = (float)(dravivioRouteMath.GetSpeedFromWat(150, user.Weight + user.Bikes.SelectedBike.Weight, targetSum) / user.Bikes.SelectedBike.Perimeter) / 1.5f;
      }
      // The search starts from the selected gear and replaces it only on a strictly smaller
      // difference, so on a tie the current gear stays.
      dravivioGear gear = user.Bikes.SelectedBike.Gears.SelectedGear;
      double ratio = Math.Abs(gear.GearRatio - gearValue);
      foreach (dravivioGear g in user.Bikes.SelectedBike.Gears)
      {
        double tmpRatio = Math.Abs(g.GearRatio - gearValue);
        if (tmpRatio < ratio)
        {
          ratio = tmpRatio;
          gear = g;
        }
      }

      user.Bikes.SelectedBike.Gears.SelectedGear = gear;
    }

    protected override void training_CoolDownStarted(dravivioTraining training)
    {
      if (DeviceContoroller != null)
        DeviceContoroller.TrainingDisplayText = string.Format("{0} - cooldown", ProfileTraining.Route.OverView.Name);

      base.training_CoolDownStarted(training);
      coolDownActivity.SetVirtualRouteIdSafe(ProfileTraining.Route.Id);
      coolDownActivity.ActivityName = string.Format("{0} {1}", ProfileTraining.Route.OverView.Name, "cool-down");
    }

    /// <summary>
    /// Once the training has started, a rider still rolling faster than AUTOPAUSE_SPEED_IN_KPH
    /// counts as pedaling even when the base check says no. Before the start, only the base result
    /// counts.
    /// </summary>
    protected override bool CheckIsPedaling(double powerValue)
    {
      bool value = base.CheckIsPedaling(powerValue);

      if (value)
        return true;

      if (!training.IsStarted)
        return value;

      if (_speed > AUTOPAUSE_SPEED_IN_KPH / 3.6f)
        return true;

      return false;
    }

    public override void SetUpDeviceResistanceText()
    {
      if ((training.WarmUpActive) || (training.CoolDownActive))
      {
        base.SetUpDeviceResistanceText();
        return;
      }

      if (DeviceContoroller == null)
        return;

      // This shows the route slope without RealityMode scaling, with one decimal place in
      // invariant format: 3.456 becomes "3.5".
      DeviceContoroller.ResistanceText = _slope.ToString("0.0", CultureInfo.InvariantCulture);
    }

    protected override void TrainingChanged()
    {
      base.TrainingChanged();

      if (training.IsFinished)
        return;

      double diff = training.ElapsedTime - _lastElapsedTime;
      bool inFinish = false;
      if (_distance < ProfileTraining.Route.OverView.Length)
      {
        Double preDistance = _distance;
        // _elapsedDistance takes the same step as _distance. SkipToDistance moves only _distance,
        // so a skipped stretch never enters ElapsedDistance.
        _distance += _speed * (training.ElapsedTime - _lastElapsedTime);
        _elapsedDistance += _distance - preDistance;
        if (_distance >= ProfileTraining.Route.OverView.Length)
        {
          // Example: preDistance 990, length 1000, new distance 1010 over diff 2 s. The fraction
          // is 10/20, so 1 s is added, and the 10-unit overshoot is taken off _elapsedDistance.
          _elapsedDuration += (ProfileTraining.Route.OverView.Length - preDistance) / (_distance - preDistance) * diff;
          _elapsedDistance -= _distance - ProfileTraining.Route.OverView.Length;
          mainActivity.DurationPrecise = TimeSpan.FromSeconds(_elapsedDuration);

          _distance = ProfileTraining.Route.OverView.Length;
          inFinish = true;
          CallEvent(_onFinish, this);
        }
        else
          if (training.IsStarted)
          _elapsedDuration += diff;

        // The stored values are updated in place so that Dest, RouteDest, Top, Lat and Lon follow
        // every tick between recordings. Listeners are told about each change.
        if (lastActivityValues != null)
        {
          dravivioRouteMath.GetLatLonFromDest(ProfileTraining.Route, _distance, out _latitude, out _longitude, out _altitude);
          for (int i = 0; i < lastActivityValues.Length; i++)
          {
            switch (lastActivityValues[i].Attribute)
            {
              case dravivioAttribute.Dest:
                lastActivityValues[i] = new dravivioAttributeValue(dravivioAttribute.Dest, _elapsedDistance);
                CallEvent(_ValueChanged, this, lastActivityValues[i]);
                break;
              case dravivioAttribute.RouteDest:
                lastActivityValues[i] = new dravivioAttributeValue(dravivioAttribute.RouteDest, _distance);
                CallEvent(_ValueChanged, this, lastActivityValues[i]);
                break;
              case dravivioAttribute.Top:
                lastActivityValues[i] = new dravivioAttributeValue(dravivioAttribute.Top, _altitude);
                CallEvent(_ValueChanged, this, lastActivityValues[i]);
                break;
              case dravivioAttribute.Lat:
                lastActivityValues[i] = new dravivioAttributeValue(dravivioAttribute.Lat, _latitude);
                CallEvent(_ValueChanged, this, lastActivityValues[i]);
                break;
              case dravivioAttribute.Lon:
                lastActivityValues[i] = new dravivioAttributeValue(dravivioAttribute.Lon, _longitude);
                CallEvent(_ValueChanged, this, lastActivityValues[i]);
                break;
            }
          }
        }
      }

      if (!training.WarmUpActive)
      {
        _lastElapsedTime = training.ElapsedTime;
      }

      // Physics and trainer updates run only when the whole seconds of ElapsedTime exceed
      // valuesCount, or on the finishing tick so the trainer switches to the finish load at once.
      if (((int)training.ElapsedTime - valuesCount <= 0) && (!inFinish))
        return;

      double powerValue = 0;
      // Power that is missing or invalid counts as 0 W.
      dravivioDeviceAttributeValue pValue = reader.GetCurrectValueByAttribute(dravivioAttribute.Power);
      if (pValue != null)
      {
        if (pValue.IsValid)
          powerValue = pValue.Value;
      };

      if (_distance < ProfileTraining.Route.OverView.Length)
      {
        dravivioRouteMath.GetLatLonFromDest(ProfileTraining.Route, _distance, out _latitude, out _longitude, out _altitude);
        _slope = dravivioRouteMath.GetSlopeInDistance(ProfileTraining.Route.GeometryPoints, _distance);

        // The speed is capped at 20 per second, which is 72 km/h in the km/h-to-per-second scale
        // used by CheckIsPedaling.
        double calculatedSpeed = Math.Min(20, dravivioRouteMath.GetSpeedFromWat(powerValue, user.Weight + bike.Weight, _slope / 100));

        // Speed changes by at most 1 per update. For example, going from 5 toward 8.4 gives 6,
        // then 7, then 8, then 8.4.
        if (Math.Abs(calculatedSpeed - _speed) > 1)
        {
          _speed = calculatedSpeed > _speed ? _speed + 1 : _speed - 1;
        }
        else
          _speed = calculatedSpeed;

        trainer.SetSelectedResistanceMode(dravivioDeviceTrainerControlMode.SlopeControl);
        // Race mode sends the real route slope. Otherwise the slope is scaled, so 6 at RealityMode
        // 0.5 becomes 3. The current speed and cadence readings are passed along.
        if (ProfileTraining.RaceMode)
          trainer.SetSlope((float)_slope, reader.GetCurrectValueByAttribute(dravivioAttribute.Speed), reader.GetCurrectValueByAttribute(dravivioAttribute.Cadence));
        else
          trainer.SetSlope((float)_slope * _realityMode, reader.GetCurrectValueByAttribute(dravivioAttribute.Speed), reader.GetCurrectValueByAttribute(dravivioAttribute.Cadence));

        double currentAlt = Altitude;
        // On the first pass _lastAlt still holds the sentinel, so the current altitude only
        // becomes the baseline.
        if (_lastAlt != double.MinValue)
        {
          if (currentAlt > _lastAlt)
            _climbed += (currentAlt - _lastAlt);

          _lastAlt = currentAlt;
        }

        _lastAlt = currentAlt;
      }
      else
      {
        // Past the finish the simulated speed is zero. The trainer holds 100 W if it accepts power
        // control; otherwise it gets a flat slope.
        _speed = 0;
        if (trainer.SetSelectedResistanceMode(dravivioDeviceTrainerControlMode.PowerControl))
          trainer.SetPower(100);
        else
          trainer.SetSlope(0, reader.GetCurrectValueByAttribute(dravivioAttribute.Speed), reader.GetCurrectValueByAttribute(dravivioAttribute.Cadence));
      }
    }

    public override float GetHotCalibrationResumePower()
    {
      return base.GetHotCalibrationResumePower();
    }

    public override string MemberName
    {
      get { return user.UserName; }
    }

    public override string MemberAvatarUrl
    {
      get { return user.AvatarURL; }
    }

    public override string MemberCountryCode
    {
      get { return user.CountryCode; }
    }

    public override float MemberWeight
    {
      get { return user.Weight; }
    }

    /// <summary>
    /// The training is cast to the route training type that both constructors require.
    /// </summary>
    public dravivioTrainingProfile ProfileTraining
    {
      get { return (dravivioTrainingProfile)training; }
    }

    /// <summary>
    /// Refused in race mode, outside the range 0 to the route length, or when the position lookup
    /// fails. Because they are out parameters, latitude, longitude and altitude are written even
    /// when the lookup fails. Resetting _lastAlt keeps the jump from counting as climbing.
    /// </summary>
    public bool SkipToDistance(double distToSkip)
    {
      if (!IsSkipToDistanceAllowed())
        return false;

      if ((distToSkip < 0) || (distToSkip > ProfileTraining.Route.OverView.Length))
        return false;
      if (!dravivioRouteMath.GetLatLonFromDest(ProfileTraining.Route, distToSkip, out _latitude, out _longitude, out _altitude))
        return false;
      _distance = distToSkip;
      _lastAlt = Altitude;
      return true;
    }

    public bool IsSkipToDistanceAllowed()
    {
      return !ProfileTraining.RaceMode;
    }

    public bool InFinish
    {
      // Exact equality works because TrainingChanged sets _distance to the route length at the
      // crossing.
      get { return _distance == ProfileTraining.Route.OverView.Length; }
    }

    /// <summary>
    /// Raised from TrainingChanged on the tick when the distance reaches the route end.
    /// </summary>
    dravivioWeakEvent<dravivioTrainingMemberAction> _onFinish;

    public event dravivioTrainingMemberAction onFinish
    {
      add { _onFinish += value; }
      remove { _onFinish -= value; }
    }

    protected override void WriteValuesToActivity(dravivioAttributeValue[] values)
    {
      if (training.WarmUpActive || training.CoolDownActive)
      {
        base.WriteValuesToActivity(values);
        return;
      }

      // After the finish, main-training values are no longer written; warm-up and cool-down values
      // always are.
      if (InFinish)
        return;

      base.WriteValuesToActivity(values);
    }

    /// <summary>
    /// Latitude, longitude, altitude and route distance are placed before the base values, and only
    /// these four are announced here. The combined array becomes lastActivityValues, which
    /// TrainingChanged then refreshes in place.
    /// </summary>
    protected override dravivioAttributeValue[] RecordValues()
    {
      dravivioAttributeValue[] recordedValues = base.RecordValues();
      if (training.WarmUpActive || training.CoolDownActive)
        return recordedValues;

      List<dravivioAttributeValue> trainingValues = new List<dravivioAttributeValue>();
      trainingValues.Add(new dravivioAttributeValue(dravivioAttribute.Lat, _latitude));
      trainingValues.Add(new dravivioAttributeValue(dravivioAttribute.Lon, _longitude));
      trainingValues.Add(new dravivioAttributeValue(dravivioAttribute.Top, _altitude));
      trainingValues.Add(new dravivioAttributeValue(dravivioAttribute.RouteDest, _distance));

      foreach (dravivioAttributeValue recordedVal in trainingValues)
        CallEvent(_ValueChanged, this, recordedVal);

      trainingValues.AddRange(recordedValues);

      lastActivityValues = trainingValues.ToArray();
      return lastActivityValues;
    }

    public TimeSpan FinishTime
    {
      get
      {
        // Zero unless a race-mode ride has reached the end. Otherwise this is the interpolated
        // duration stored at the crossing.
        if (!InFinish || !(ProfileTraining.RaceMode))
          return TimeSpan.Zero;

        return mainActivity.DurationPrecise;
      }
    }
  }
}
