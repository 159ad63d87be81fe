/*
 * Uploads one activity to the server with a POST to the import endpoint. SetUpParameters builds
 * the request: format and compression flags, the local UTC offset in whole hours, and the activity
 * converted to the older TrainingRecord XML, then gzipped and base64-encoded. Pedal data and
 * statistics JSON are added only when present. The reply must hold a process id string, which
 * becomes the result.
 */
using System;
using System.IO.Compression;
using System.Net.Json;
using alroVel.Activity.OldModel;
using alroVel.Api;
using alroVel.IO;
using alroVel.User;

namespace alroVel.Activity
{
	/// <summary>
	/// An implementation of <see cref="dravivioApiOperation"/> that uploads Activity file to the cloud.
	/// </summary>
	public class dravivioApiOperationImportActivity : dravivioApiOperation<string>
	{
		dravivioActivity _activity;

		/// <param name="loggedUser">User for OAuth authentication of calls to Web Service.</param>
		/// <param name="activity">Activity to upload.</param>
		public dravivioApiOperationImportActivity(dravivioUser loggedUser, dravivioActivity activity)
			: base(loggedUser)
		{
			_activity = activity;
		}

		protected override System.Net.Http.HttpMethod HttpMethod
        {
			get
            {
				return System.Net.Http.HttpMethod.Post;
            }
        }

		protected override string MethodUri
        {
			get
			{
				return "/workout/import";
			}
		}

		protected override void SetUpParameters()
		{
			parameters.Add(new QueryParameter("ftype","native"));
            parameters.Add(new QueryParameter("compressed","1"));
            TimeSpan utcOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
            // Minutes are dropped, so an offset of +5:30 is sent as 5 and -3:30 as -3.
            int offsetInHours = utcOffset.Days * 24 + utcOffset.Hours;
            parameters.Add(new QueryParameter("hoursoffset", offsetInHours.ToString()));

            string fileParam = CreateFileParameter();
            parameters.Add(new QueryParameter("file", fileParam));

            string pedalDataParam = CreatePedalDataParameter();
            if (!string.IsNullOrEmpty(pedalDataParam))
            {
				parameters.Add(new QueryParameter("pedal_data", pedalDataParam));
            }

            string statisticParam = CreateActivityStatisticsParameter();
            if(!string.IsNullOrEmpty(statisticParam))
            {
				parameters.Add(new QueryParameter("statisticdata", statisticParam));
            }
        }

		protected override String ParseResult(JsonObject json)
		{
			string processId = Convert.ToString(json.GetValue());
			// A missing or empty id throws, so the operation cannot end with an empty result.
			if(string.IsNullOrEmpty(processId))
			{
				throw new InvalidOperationException("no processid returned");
			}
			return processId;
		}

		private string CreateFileParameter()
		{
			TrainingRecord oldRecord = TrainingRecord.fromDravivioActivity(_activity);
			return dravivioEncoder.ToBase64GzipString(gzipStream => oldRecord.ToXmlStream(gzipStream));
		}

		private string CreatePedalDataParameter()
		{
			dravivioActivityPedalData activityPedalData = _activity.PedalData;

			string pedalData = null;
			// A saved pedal data file takes priority over encoding the packets held in memory.
			var filePath = activityPedalData.FilePath;
			if(filePath != null)
			{
				pedalData = dravivioFileLoader.LoadFileAsString(filePath);
			}

			// Returns the file text if it loaded, or null when nothing loaded and there are no
			// packets, so the parameter is skipped. JSON is generated and the event logged as an
			// error only when the file gave nothing but packets exist.
			if(pedalData != null || activityPedalData.IsEmpty)
			{
				return pedalData;
			}

			dravivioLogger.GetLogger(this).Error("Generating PedalData JSON instead of reading from file.");
			return activityPedalData.GetJsonString();
		}

		private string CreateActivityStatisticsParameter()
		{
			// Without a statistic there is nothing to send, and the statisticdata parameter is
			// left out.
			if (_activity.ActivityStatistic == null) return null;
			
			return dravivioIOUtils.SaveJsonToString(_activity.ActivityStatistic);
		}
	}
}
