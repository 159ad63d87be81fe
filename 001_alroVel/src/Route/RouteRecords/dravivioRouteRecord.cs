/*
 * Holds one user's result on a route: who rode it, when, for how long and with which averages, as
 * plain get/set properties. CreateFromApiResult is the only code here that fills it. It reads each
 * field from a JSON object through dravivioJsonConvertor, using a default for absent keys. It
 * falls back to an alternate key for duration and avatar when the first value is empty, and
 * derives watts per kilogram from average power and user weight.
 */
using System;
using System.Net.Json;
using alroVel.Api;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Route.RouteRecords
{
    public class dravivioRouteRecord
    {
        int userID;
        public int UserID {
            get { return userID; }
            set { userID = value; } }

        string userName;
        public string UserName {
            get { return userName; }
            set { userName = value; } }

        DateTime date;
        public DateTime Date {
            get { return date; }
            set { date = value; } }

        public TimeSpan Duration {
            get { return duration; }
            set { duration = value; } }

        TimeSpan duration;
        float avgSpeed;
        public float AverageSpeed {
            get { return avgSpeed; }
            set { avgSpeed = value; } }

        float avgPower;
        public float AveragePower {
            get { return avgPower; }
            set { avgPower = value; } }

        float avgHeartRate;
        public float AverageHeartRate {
            get { return avgHeartRate; }
            set { avgHeartRate = value; } }

        string userAvatarURL;
        public string UserAvatarURL {
            get { return userAvatarURL; }
            set { userAvatarURL = value; } }

        string userCountryCode;
        public string UserCountryCode {
            get { return userCountryCode; }
            set { userCountryCode = value; } }

        string _userCareerLevelName;
        public string UserCareerLevelName {
            get { return _userCareerLevelName; }
            set { _userCareerLevelName = value; } }

        int activityID;
        public int ActivityID {
            get { return activityID; }
            set { activityID = value; } }

        string deviceName;
        public string DeviceName {
            get { return deviceName; }
            set { deviceName = value; } }

        float avgWatKG;
        public float AverageWattPerKG {
            get { return avgWatKG; }
            set { avgWatKG = value; } }

        public static dravivioRouteRecord CreateFromApiResult(JsonObjectCollection data)
        {
            dravivioRouteRecord rr = new dravivioRouteRecord();
            // Missing numeric keys become 0 and missing string keys become null. A missing date
            // leaves default(DateTime).
            rr.ActivityID = dravivioJsonConvertor.GetInt(data, "workoutid", 0);
            rr.UserID = dravivioJsonConvertor.GetInt(data, "userid", 0);
            rr.UserName = dravivioJsonConvertor.GetString(data, "username", null);
            rr.date = dravivioJsonConvertor.GetDateTime(data, "date", default(DateTime));
            // Duration comes in milliseconds as an int. For example, 3600000 becomes one hour.
            rr.Duration = TimeSpan.FromMilliseconds(dravivioJsonConvertor.GetInt(data, "duration", 0));
            if (rr.duration == TimeSpan.Zero) // kompatibilita se staryma aktivitama
                rr.Duration = TimeSpan.FromMilliseconds(dravivioJsonConvertor.GetInt(data, "time", 0));
            rr.AverageSpeed = dravivioJsonConvertor.GetFloat(data, "speedavg", 0f);
            rr.AveragePower = dravivioJsonConvertor.GetFloat(data, "poweravg", 0f);
            rr.AverageHeartRate = dravivioJsonConvertor.GetFloat(data, "heartavg", 0f);
            rr.deviceName = dravivioJsonConvertor.GetString(data, "devicename", null);
            rr.UserAvatarURL = dravivioJsonConvertor.GetString(data, "useravatar", null);
            // The alternate avatar key is read only when the first one is null or empty.
            if (string.IsNullOrEmpty(rr.userAvatarURL))
                rr.UserAvatarURL = dravivioJsonConvertor.GetString(data, "avatar", null);
            rr.UserCountryCode = dravivioJsonConvertor.GetString(data, "usercountryid", null);
            rr.UserCareerLevelName = dravivioJsonConvertor.GetString(data, "careerlevel_name", null);
            float userWeight = dravivioJsonConvertor.GetFloat(data, "userweight", 0);
            // For example, 250 W at 75 kg gives about 3.33. A missing or non-positive weight gives
            // 0 instead of dividing by it.
            rr.AverageWattPerKG = userWeight > 0 ? rr.AveragePower / userWeight : 0f;
            return rr;
        }
    }
}
