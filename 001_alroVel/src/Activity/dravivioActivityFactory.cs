/*
 * Static helpers that turn JSON objects returned by the web API into activity model objects:
 * summaries, per-attribute statistics, power peaks, surge counts and laps. Each method reads
 * fields by key through dravivioJsonConvertor and fills a fresh object, so no state is shared
 * between calls. Speed values are divided by 3.6, which converts km/h to m/s before storing.
 * Summary parsing sends each aggregate average through SetAggregateValue, and lap parsing reuses
 * CreateStatisticFromApiResult for every aggregate of the lap.
 */
using System;
using System.Net.Json;
using System.Collections.Generic;
using alroVel.Activity.Statistic;
using alroVel.Api;
using alroVel.Training;
using alroVel.User;

namespace alroVel.Activity
{
	public static class dravivioActivityFactory
	{
		/**
		 * @ingroup activity_import
		 * @brief Create Activity summary (dravivioActivityInfo) from json.
		 * 
		 * This method parses Activity summary from json object {@link dravivioApiOperation#ResultElement} provide from
		 * {@link DravivioApiOperationGetActivityFull}, or an element in {@link DravivioApiOperationGetActivityList}. Json format of
		 * this object is described on the link to method mentioned.
		 * 
		 * @sa CreateActivityFromApiResult
		 */
		public static dravivioActivityInfo CreateActivityInfoFromApiResult(JsonObjectCollection json)
		{
			dravivioActivityInfo info = new dravivioActivityInfo();

			info.Id = dravivioJsonConvertor.GetInt(json, "workoutid");
			info.DurationPrecise = dravivioJsonConvertor.GetDouble(json, "duration");
			info.Distance = dravivioJsonConvertor.GetInt(json, "distance");
			info.ActivityName = dravivioJsonConvertor.GetString(json, "title");
			info.StartTime = dravivioJsonConvertor.GetDateTime(json, "starttime");
			// The integer is cast straight to the enum, so an unknown number gives an unnamed enum
			// value rather than an error.
			info.TrainingType = (dravivioTrainingType)dravivioJsonConvertor.GetInt(json, "activitysourcetype");

			// aggregations
			var aggregates = (JsonArrayCollection)json["aggregates"];
			// Only the average of each aggregate is used for the summary; its min and max are not
			// read here.
			foreach (JsonObjectCollection aggregate in aggregates)
			{
				int aggId = dravivioJsonConvertor.GetInt(aggregate, "aggregateid");
				// The average is read as an int and only then widened to the float parameter of
				// SetAggregateValue.
				int avg = dravivioJsonConvertor.GetInt(aggregate, "avg");

				SetAggregateValue(aggId, avg, info);
			}

			var totals = (JsonArrayCollection)json["totals"];
			foreach (JsonObjectCollection total in totals)
			{
				int totalId = dravivioJsonConvertor.GetInt(total, "totalid");

				// Only the TSS and IF totals are kept and other total ids are skipped; if an id
				// appears twice, the later value wins.
				if (totalId == (int)dravivioAttribute.TSSMeter)
				{
					info.StatisticTSS = dravivioJsonConvertor.GetFloat(total, "value");
				}
				if(totalId == (int)dravivioAttribute.IF)
				{
					info.StatisticIF = dravivioJsonConvertor.GetFloat(total, "value");
				}
			}
			
			return info;
		}

		/**
		 * @ingroup activity_import
		 * @brief Set cumulated value.
		 * 
		 * This method is called eg. from {@link CreateActivityInfoFromApiResult} for each cumulated (aggregated) value.
		 * 
		 * @sa CreateActivityFromApiResult
		 */
		private static void SetAggregateValue(int aggId, float avgValue, dravivioActivityInfo info)
		{
			// Ids that match no case leave info unchanged, and Cadence is matched but stored
			// nowhere.
			switch ((dravivioAttribute)aggId)
			{
			case dravivioAttribute.HeartRate:
				info.StatisticAverageHeartRate = avgValue;
				break;
			case dravivioAttribute.Power:
				info.StatisticAveragePower = avgValue;
				break;
			case dravivioAttribute.Cadence:
				break;
			case dravivioAttribute.Speed:
				// Dividing by 3.6 turns km/h into m/s: an average of 36 is stored as 10.
				info.StatisticAverageSpeed = avgValue / 3.6f;
				break;
			}
		}

		/**
		 * @ingroup activity_import
		 * @brief Create statistic for a gadget from json.
		 * 
		 * This method parses one gadget statistic from json object. The object provided as json contains aggregated data
		 * about one device measurement (for example Power). To get such an object, use {@link dravivioApiOperation#ResultElement}
		 * and find an element within a list {@ilnk dravivioApiOperation#AggregateList} via 'aggregateid' member and it's content.
		 * Json format of this object is described at {@sa DravivioApiOperationGetActivityList}.
		 */
		public static dravivioAttributeStatistic CreateStatisticFromApiResult(JsonObjectCollection json)
		{
			int aggId = dravivioJsonConvertor.GetInt(json, "aggregateid");
			int min = dravivioJsonConvertor.GetInt(json, "min");
			int max = dravivioJsonConvertor.GetInt(json, "max");
			int avg = dravivioJsonConvertor.GetInt(json, "avg");
			
			dravivioAttributeStatistic stat = new dravivioAttributeStatistic
			{
				Attribute = (dravivioAttribute)aggId,
				Min = min,
				Max = max,
				Avg = avg
			};

			// convert speed values to m/s
			if(aggId == (int)dravivioAttribute.Speed)
			{
				// Same conversion applied to all three values: a max of 54 becomes 15 and a min of
				// 18 becomes 5.
				stat.Avg = stat.Avg / 3.6f;
				stat.Max = stat.Max / 3.6f;
				stat.Min = stat.Min / 3.6f;
			}
			
			return stat;
		}

		/// <summary>
		/// Builds seven power peak values, in the order 5 s, 30 s, 1, 5, 20, 30 and 60 minutes.
		/// Element i must carry the key for slot i, and the text before the first space of each
		/// value is parsed as a number with invariant culture, so "250 W" gives 250.
		/// </summary>
		public static List<dravivioActivityPeakValue> CreatePeakValuesFromApiResult(JsonArrayCollection json)
		{
			List<string> input = new List<string>();
			List<dravivioActivityPeakValue> output = new List<dravivioActivityPeakValue>();

			// An array of any length other than seven is replaced by seven "0 " placeholders that
			// parse to 0, so a returned list always has seven entries.
			if (json.Count != 7)
			{
				for (int i = 0; i < 7; ++i)
				{
					input.Add("0 ");
				}
			}
			else
			{
				String value = dravivioJsonConvertor.GetString(json[0] as JsonObjectCollection, "5 second PP");
				input.Add(value);
				value = dravivioJsonConvertor.GetString(json[1] as JsonObjectCollection, "30 second PP");
				input.Add(value);
				value = dravivioJsonConvertor.GetString(json[2] as JsonObjectCollection, "1 minute PP");
				input.Add(value);
				value = dravivioJsonConvertor.GetString(json[3] as JsonObjectCollection, "5 minute PP");
				input.Add(value);
				value = dravivioJsonConvertor.GetString(json[4] as JsonObjectCollection, "20 minute PP");
				input.Add(value);
				value = dravivioJsonConvertor.GetString(json[5] as JsonObjectCollection, "30 minute PP");
				input.Add(value);
				value = dravivioJsonConvertor.GetString(json[6] as JsonObjectCollection, "60 minute PP");
				input.Add(value);
			}

			foreach (string str in input)
			{
				dravivioActivityPeakValue val = new dravivioActivityPeakValue();
				val.Attribute = dravivioAttribute.Power;
				// Split(' ')[0] keeps the text before the first space; the trailing space in "0 "
				// leaves "0".
				val.PeakValue = Convert.ToDouble(str.Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture);
				output.Add(val);
			}

			return output;
		}

		/// <summary>
		/// Returns four surge counts, each tagged as Power. The count comes from the first member
		/// of each element, whatever its key, so only the position of the member matters.
		/// </summary>
		public static List<dravivioActivitySurge> CreateSurgesFromApiResult(JsonArrayCollection json)
		{
			List<dravivioActivitySurge> output = new List<dravivioActivitySurge>();

			// An array of any other length gives four zero counts instead of an error.
			if (json.Count != 4)
			{
				for (int i = 0; i < 4; ++i)
				{
					output.Add(new dravivioActivitySurge()
						{
							Attribute = dravivioAttribute.Power,
							SurgesCount = 0,
						});
				}
			}
			else
			{
				// The first member's Name is fetched and then passed back to GetInt, which reads
				// the value stored under that same key.
				int value = dravivioJsonConvertor.GetInt(json[0] as JsonObjectCollection, ((JsonObjectCollection)json[0])[0].Name);
				output.Add(new dravivioActivitySurge()
					{
						Attribute = dravivioAttribute.Power,
						SurgesCount = value,
					});
				value = dravivioJsonConvertor.GetInt(json[1] as JsonObjectCollection, ((JsonObjectCollection)json[1])[0].Name);
				output.Add(new dravivioActivitySurge()
					{
						Attribute = dravivioAttribute.Power,
						SurgesCount = value,
					});
				value = dravivioJsonConvertor.GetInt(json[2] as JsonObjectCollection, ((JsonObjectCollection)json[2])[0].Name);
				output.Add(new dravivioActivitySurge()
					{
						Attribute = dravivioAttribute.Power,
						SurgesCount = value,
					});
				value = dravivioJsonConvertor.GetInt(json[3] as JsonObjectCollection, ((JsonObjectCollection)json[3])[0].Name);
				output.Add(new dravivioActivitySurge()
					{
						Attribute = dravivioAttribute.Power,
						SurgesCount = value,
					});
			}

			return output;
		}



		/// <summary>
		/// Builds a lap from start and end time and distance, read as doubles, and a title, then
		/// fills a per-user statistic with one entry per aggregate.
		/// </summary>
		public static dravivioActivityLap CreateLapFromApiResult(JsonObjectCollection json, dravivioUser user)
		{
			dravivioActivityLap lap = new dravivioActivityLap();
			lap.StartTime = dravivioJsonConvertor.GetDouble(json, "starttime");
			lap.EndTime = dravivioJsonConvertor.GetDouble(json, "endtime");
			lap.StartDistance = dravivioJsonConvertor.GetDouble(json, "startdist");
			lap.EndDistance = dravivioJsonConvertor.GetDouble(json, "enddist");
			lap.Name = dravivioJsonConvertor.GetString(json, "laptitle");

			var aggregates = (JsonArrayCollection)json["aggregates"];
			// The statistic has to exist before the loop adds entries to its AttributesStatistics,
			// keyed by attribute.
			lap.Statistic = new dravivioActivityStatistic(user);
			foreach (JsonObjectCollection aggregate in aggregates)
			{
				dravivioAttributeStatistic stat = dravivioActivityFactory.CreateStatisticFromApiResult(aggregate);
				lap.Statistic.AttributesStatistics.Add(stat.Attribute, stat);
			}

			return lap;
		}
	}
}
