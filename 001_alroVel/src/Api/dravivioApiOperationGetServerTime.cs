/*
 * Reads the server clock from /utility/servertime and returns it as a DateTime.
 */
using System;
using System.Net.Json;

namespace alroVel.Api
{
    public class dravivioApiOperationGetServerTime : dravivioApiOperation<DateTime>
    {
        public dravivioApiOperationGetServerTime(User.dravivioUser loggedUser) : base(loggedUser) { }

        protected override string MethodUri { get { return "/utility/servertime"; } }

        protected override DateTime ParseResult(JsonObject json)
        {
            object timestamp = json == null ? null : json.GetValue();
            if (timestamp == null)
                throw new ApplicationException("no servertime returned");
            // Half of the measured ElapsedTime is added to allow for the reply's travel time. For
            // example, 400 ms elapsed adds 200 ms to the server's timestamp.
            return DateTimeHelper.FromUnixTimestamp(dravivioJsonConvertor.ParseDouble(timestamp)) + TimeSpan.FromTicks(ElapsedTime.Ticks / 2);
        }
    }
}
