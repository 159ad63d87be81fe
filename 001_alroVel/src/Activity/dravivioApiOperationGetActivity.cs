/*
 * Requests a workout detail by id with time series included and maps the JSON reply onto a new
 * activity. Scalar fields are copied first. Then come laps, per-attribute aggregates, power peaks
 * and surges, zone times, the encoded time series, and finally the totals. The statistic is
 * created for the logged-in user, whose power and heart-rate zone settings are needed to build the
 * zone statistics. The activity gets no owner and is marked Finished, so it cannot be switched
 * into Recording.
 */
using System;
using alroVel.Api;
using System.Collections.Generic;
using System.Linq;
using System.Net.Json;
using alroVel.User;
using alroVel.Activity.Statistic;

namespace alroVel.Activity
{
	/// <summary>
	/// Fetches one finished workout with its time series and turns the JSON reply into a
	/// dravivioActivity owned by the logged-in user.
	/// </summary>
	public class dravivioApiOperationGetActivity: dravivioApiOperation<dravivioActivity>
	{
		/// <summary>
		/// Workout id, sent as the workoutid query parameter.
		/// </summary>
		int Id { get; set; }
		public dravivioApiOperationGetActivity (dravivioUser loggedUser, int id) : base(loggedUser)
		{
			Id = id;
		}

		protected override string MethodUri {
			get {
				return "/workout/detail";
			}
		}

		protected override void SetUpParameters ()
		{
			// includetimeseries is set so that the reply carries the timeseries string parsed in
			// ParseResult.
			parameters.Add (new dravivioApiOAuthBase.QueryParameter("workoutid", dravivioJsonConvertor.Format(Id)));
			parameters.Add(new dravivioApiOAuthBase.QueryParameter("includetimeseries", "1"));
		}

		protected override dravivioActivity ParseResult (JsonObjectCollection json)
		{
			// The parameterless constructor leaves the activity without an owner, and Statistic
			// stays null until it is assigned below.
			dravivioActivity activity = new dravivioActivity();
			// Setting Finished clears any ApiProcessId and blocks any later change into Recording.
			activity.State = dravivioActivityState.Finished;
			activity.Id = json.GetInt("workoutid", 0);
			activity.UserId = json.GetInt("userid", 0);
			activity.SportId = json.GetInt("sportid", 0);
			activity.VirtualRouteId = json.GetInt("virtualrouteid", 0);
			activity.IntervalId = json.GetInt("intervalid", 0);
			activity.StartTime = json.GetDateTime("starttime", default(DateTime));
			// Duration arrives in whole seconds. A zero here leaves DurationPrecise to fall back
			// to the longest time series, which is added later.
			activity.DurationPrecise = TimeSpan.FromSeconds(json.GetInt("duration", 0));
			activity.Distance = json.GetInt("distance", 0);
			activity.DeviceType = json.GetString("devicetype");
			activity.UserWeight = json.GetFloat("currentweight", 0);
			activity.ActivityName = json.GetString ("title");
			activity.TrainingType = (Training.dravivioTrainingType) json.GetInt ("activitysourcetype", 0);
			activity.NetRaceID = json.GetInt ("onlineraceid", 0);
			// Each lap JSON object becomes a lap created for the logged-in user.
			List<dravivioActivityLap> laps = dravivioJsonConvertor.ParseList(json["laps"] as JsonArrayCollection, lap => dravivioActivityFactory.CreateLapFromApiResult(lap, LoggedUser));
			activity.Laps.AddRange(laps);

			// The statistic must exist before aggregates, peaks, surges, zones and totals are
			// written into it.
			activity.Statistic = new dravivioActivityStatistic (LoggedUser);
			JsonArrayCollection aggregates = (JsonArrayCollection) json ["aggregates"];
			foreach (JsonObjectCollection aggregateJson in aggregates) {
				var stat = dravivioActivityFactory.CreateStatisticFromApiResult(aggregateJson);
				// Each aggregate is keyed by its own attribute.
				activity.Statistic.AttributesStatistics.Add(stat.Attribute, stat);
			}

			JsonArrayCollection peakPower = (JsonArrayCollection) json ["peakPower"];
			activity.Statistic.PowerPeaks.AddRange (dravivioActivityFactory.CreatePeakValuesFromApiResult (peakPower));

			JsonArrayCollection surges = (JsonArrayCollection) json ["surge"];
			activity.Statistic.PowerSurges.AddRange (dravivioActivityFactory.CreateSurgesFromApiResult (surges));

			JsonArrayCollection zones = (JsonArrayCollection) json ["zones"];
			for (int i = 0; i < zones.Count; i++) {
				string zoneType = dravivioJsonConvertor.GetString (zones [i] as JsonObjectCollection, "zoneid"); 
				JsonArrayCollection profiles = ((zones [i] as JsonObjectCollection)["profiles"]) as JsonArrayCollection;
				// Only zoneid watt selects power zones, and every other zone id is treated as
				// heart rate. The user needs a zone setting of that type, and the zone needs at
				// least five profiles, whose time values fill slots 0 to 4.
				if (zoneType == "watt") {
					var userPowerZones = LoggedUser.ZonesSettings.First (z => z.Type == dravivioUserZonesSettings.dravivioUserZonesSettingsType.Power);
					activity.Statistic.PowerZonesStatistic = new dravivioActivityZoneStatistic (userPowerZones);
					activity.Statistic.PowerZonesStatistic.TimeInZones [0] = dravivioJsonConvertor.GetInt (profiles [0] as JsonObjectCollection, "time");
					activity.Statistic.PowerZonesStatistic.TimeInZones [1] = dravivioJsonConvertor.GetInt (profiles [1] as JsonObjectCollection, "time");
					activity.Statistic.PowerZonesStatistic.TimeInZones [2] = dravivioJsonConvertor.GetInt (profiles [2] as JsonObjectCollection, "time");
					activity.Statistic.PowerZonesStatistic.TimeInZones [3] = dravivioJsonConvertor.GetInt (profiles [3] as JsonObjectCollection, "time");
					activity.Statistic.PowerZonesStatistic.TimeInZones [4] = dravivioJsonConvertor.GetInt (profiles [4] as JsonObjectCollection, "time");
				} else {
					var userHeartRateZones = LoggedUser.ZonesSettings.First (z => z.Type == dravivioUserZonesSettings.dravivioUserZonesSettingsType.HeartRate);
					activity.Statistic.HeartRateZonesStatistic = new dravivioActivityZoneStatistic (userHeartRateZones);
					activity.Statistic.HeartRateZonesStatistic.TimeInZones [0] = dravivioJsonConvertor.GetInt (profiles [0] as JsonObjectCollection, "time");
					activity.Statistic.HeartRateZonesStatistic.TimeInZones [1] = dravivioJsonConvertor.GetInt (profiles [1] as JsonObjectCollection, "time");
					activity.Statistic.HeartRateZonesStatistic.TimeInZones [2] = dravivioJsonConvertor.GetInt (profiles [2] as JsonObjectCollection, "time");
					activity.Statistic.HeartRateZonesStatistic.TimeInZones [3] = dravivioJsonConvertor.GetInt (profiles [3] as JsonObjectCollection, "time");
					activity.Statistic.HeartRateZonesStatistic.TimeInZones [4] = dravivioJsonConvertor.GetInt (profiles [4] as JsonObjectCollection, "time");
				}
			}

			// Time series arrive as a JSON-encoded string inside the reply and are parsed a second
			// time. Series that ParseJsonTimeseries rejects are skipped.
			JsonArrayCollection timeseries = (JsonArrayCollection)dravivioJsonConvertor.ParseEncodedJson (dravivioJsonConvertor.GetString (json, "timeseries"));
			foreach (JsonObjectCollection timeseriesJson in timeseries) {
				var tm = ParseJsonTimeseries (timeseriesJson);
				if (tm != null) {
					activity.Timeseries.Add (tm);
				}
			}

			JsonArrayCollection totals = (JsonArrayCollection)json["totals"];
			activity.Statistic.UserFTP = json.GetInt("currentftp", 0);
			activity.Statistic.UserWeight = json.GetFloat("currentweight", 0);
			// Duration is read after the time series are added, so a reported duration of zero
			// yields the longest series' duration here.
			activity.Statistic.CountedTime = activity.Duration;

			// Created before the totals loop so that ids 53 to 55 can fill its fields.
			activity.Statistic.PowerNormalizeCounter = new dravivioActivityNormalizeValue
			{
				Attribute = dravivioAttribute.Power,
			};

			foreach (JsonObjectCollection total in totals) {
				// Each total is matched by its id, and unmatched ids are ignored. For id 52, a
				// value of 250 becomes a PowerSum of 250000.
				int totalId = total.GetInt ("totalid", 0);
				if (totalId == 52) {
					activity.Statistic.PowerSum = total.GetInt ("value", 0) * 1000;
					// kJ -> J
				}
				if (totalId == 53) {
					activity.Statistic.PowerNormalizeCounter.NormalizedValue = total.GetFloat("value", 0);
				}
				if (totalId == 54) {
					activity.Statistic.PowerNormalizeCounter.ZeroValueTime = TimeSpan.FromSeconds (total.GetInt ("value", 0));
				}
				if (totalId == 55) {
					activity.Statistic.PowerNormalizeCounter.ZeroValueTimePercent = total.GetFloat("value", 0);
				}
			}

			return activity;
		}

		private dravivioActivityTimeseries ParseJsonTimeseries(JsonObjectCollection json)
		{
			// The key is read as atributeid.
			JsonObjectCollection metaJson = (JsonObjectCollection)json["meta"];
			dravivioActivityTimeseries timeseries = new dravivioActivityTimeseries();
			timeseries.AttributeId = metaJson.GetInt("atributeid", 0);

			// Attribute ids of 1000 or above are dropped, and the caller skips the null.
			if (timeseries.AttributeId >= 1000)
				return null;

			timeseries.Interval = metaJson.GetInt ("interval", 0);
			JsonArrayCollection dataJson = (JsonArrayCollection)json["data"];
			// A series without data is logged and discarded rather than added empty.
			if (!dataJson.Any())
			{
				dravivioLogger.GetLogger(this).Error(string.Format("No data for attribute: {0}", timeseries.AttributeId));
				return null;
			}

			// Values are parsed lazily, when AddValueRange enumerates them.
			IEnumerable<float> values = dataJson.Select(x => dravivioJsonConvertor.ParseFloat(x.GetValue()));

			if (timeseries.Attribute == dravivioAttribute.Speed)
			{
				// Speed values are divided by 3.6, so 36 becomes 10. Other attributes keep their
				// values.
				timeseries.AddValueRange(values.Select(o => o / 3.6f));
			}
			else
			{
				timeseries.AddValueRange(values);
			}

			return timeseries;
		}
	}

}
