/*
 * Searches workouts on the server. Each request field is turned into a query parameter only when
 * it differs from its "not set" value, such as zero, empty, All, Unknown or false. The JSON array
 * reply is turned into workouts by the shared factory.
 */
using System.Globalization;
using System.Linq;
using System.Net.Json;
using alroVel.Api;
using alroVel.User;

namespace alroVel.Workout
{
    /// <summary>
    /// GET /interval/list: workouts matching the request (only the filters that are set are sent:
    /// category, name, intervaltypeid, durationfrom/to, tssfrom/to, owner, video=1, rating, premium=1, videopartner);
    /// the reply is an array of workouts as /user/interval/list gives them.
    /// </summary>
    public class dravivioApiOperationWorkoutFind : dravivioApiOperation<dravivioWorkout[]>
    {
        private readonly dravivioWorkoutFindRequest request;

        public dravivioApiOperationWorkoutFind(dravivioUser loggedUser, dravivioWorkoutFindRequest request) : base(loggedUser)
        {
            this.request = request;
        }

        protected override string MethodUri { get { return "/interval/list"; } }

        protected override void SetUpParameters()
        {
            // A category id of zero or less means no category filter.
            if (request.CategoryId > 0) parameters.Add(new QueryParameter("category", dravivioJsonConvertor.Format(request.CategoryId)));
            if (!string.IsNullOrEmpty(request.Name)) parameters.Add(new QueryParameter("name", request.Name));
            // All means no type filter. Any other type is sent as its enum number.
            if (request.WorkoutType != dravivioWorkoutType.All) parameters.Add(new QueryParameter("intervaltypeid", dravivioJsonConvertor.Format((int)request.WorkoutType)));
            // Duration and TSS ranges become name+from and name+to pairs, for example durationfrom
            // and durationto.
            AddRange("duration", request.DurationFrom, request.DurationTo);
            AddRange("tss", request.TSSFrom, request.TSSTo);
            // The creator's user name is sent under the parameter name owner.
            if (!string.IsNullOrEmpty(request.CreatorUserName)) parameters.Add(new QueryParameter("owner", request.CreatorUserName));
            if (request.Video) parameters.Add(new QueryParameter("video", "1"));
            if (request.Rating > 0) parameters.Add(new QueryParameter("rating", dravivioJsonConvertor.Format(request.Rating)));
            if (request.Premium) parameters.Add(new QueryParameter("premium", "1"));
            // The partner goes out as the enum member's name, not its number.
            if (request.VideoPartner != dravivioWorkoutVideoPartnerType.Unknown) parameters.Add(new QueryParameter("videopartner", request.VideoPartner.ToString()));
        }

        /// <summary>
        /// Both bounds are sent when either one is positive. For example, from 0 and to 60 sends
        /// durationfrom=0 and durationto=60.
        /// </summary>
        private void AddRange(string name, float from, float to)
        {
            if (from <= 0 && to <= 0)
                return;
            // The "0" format rounds to a whole number, so 45.6 becomes "46". InvariantCulture
            // keeps the text free of culture-specific formatting.
            parameters.Add(new QueryParameter(name + "from", from.ToString("0", CultureInfo.InvariantCulture)));
            parameters.Add(new QueryParameter(name + "to", to.ToString("0", CultureInfo.InvariantCulture)));
        }

        protected override dravivioWorkout[] ParseResultArray(JsonArrayCollection jsonArray)
        {
            // Every array element is parsed with CreateWorkoutFromApiResult.
            return dravivioJsonConvertor.ParseList(jsonArray, dravivioWorkoutFactory.CreateWorkoutFromApiResult).ToArray();
        }
    }
}
