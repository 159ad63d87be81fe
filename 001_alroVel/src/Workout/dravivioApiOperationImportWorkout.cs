/*
 * Uploads a workout file to the server, which turns it into a workout. The reply carries the
 * workout and whether it is new. The file text travels as a plain parameter next to the file name.
 */
using System.Net.Http;
using System.Net.Json;
using alroVel.Api;
using alroVel.User;

namespace alroVel.Workout
{
    /// <summary>
    /// POST /interval/import with filename and file (the file's text): the reply is
    /// {"interval": workout, "isnew": bool}, isnew false when the same workout was imported before.
    /// </summary>
    public class dravivioApiOperationImportWorkout : dravivioApiOperation<dravivioWorkoutImportResult>
    {
        private readonly dravivioWorkoutImportRequest request;

        public dravivioApiOperationImportWorkout(dravivioUser loggedUser, dravivioWorkoutImportRequest request) : base(loggedUser)
        {
            this.request = request;
        }

        protected override string MethodUri { get { return "/interval/import"; } }
        protected override HttpMethod HttpMethod { get { return HttpMethod.Post; } }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("filename", request.FileName));
            // The whole file content is sent as one parameter value, with nothing done to it
            // first.
            parameters.Add(new QueryParameter("file", request.Content));
        }

        protected override dravivioWorkoutImportResult ParseResult(JsonObjectCollection json)
        {
            // A missing interval, or one that is not a JSON object, ends parsing with
            // InvalidApiResponseException.
            var interval = json["interval"] as JsonObjectCollection;
            if (interval == null)
                throw new InvalidApiResponseException("no interval");
            // The workout is built by the same factory as the list and detail calls. GetBool is
            // passed true as its last argument.
            return new dravivioWorkoutImportResult
            {
                Workout = dravivioWorkoutFactory.CreateWorkoutFromApiResult(interval),
                IsNew = dravivioJsonConvertor.GetBool(json, "isnew", true)
            };
        }
    }
}
