/*
 * Describes a sponsorship content item for a training type and fetches one from the API.
 * dravivioApiOperationGetSponsorship stores the requested training type and an optional activity
 * id. SetUpParameters turns those into query parameters for the /workout/sponsorship method.
 * ParseResult maps the JSON fields of the reply onto a new dravivioSponsorship.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using alroVel.Api;
using alroVel.Training;
using alroVel.User;

namespace alroVel.Activity.Sponsorship
{
    /// <summary>
    /// Reklama treningu (i jego przebiegu)
    /// </summary>
    public class dravivioSponsorship
    {
        /// <summary>
        /// Typ trenignu którym jest ta reklama
        /// </summary>
        public dravivioTrainingType Type { get; set; }

        /// <summary>
        /// Rodzaj reklamy
        /// </summary>
        public dravivioContentType ContentType { get; set; }

        /// <summary>
        /// Url obrazku reklamowego
        /// </summary>
        public string ContentUrl { get; set; }

        /// <summary>
        /// Link do reklamy
        /// </summary>
        public string SponsorUrl { get; set; }

        /// <summary>
        /// Tekst reklamujący 
        /// </summary>
        public string Text { get; set; }
    }

    public class dravivioApiOperationGetSponsorship
        : dravivioApiOperation<dravivioSponsorship>
    {
        private dravivioTrainingType Type { get; set; }
        private int? Id { get; set; }

        protected override string MethodUri
        {
            get { return "/workout/sponsorship"; }
        }

        public dravivioApiOperationGetSponsorship(dravivioUser loggedUser, dravivioTrainingType type, int? id)
            : base(loggedUser)
        {
            Type = type;
            Id = id;
        }

        protected override void SetUpParameters()
        {
            // Unspecify sends no activitytype. Any other type is sent as its lowercase enum name;
            // for example, FreeRide becomes "freeride".
            if (Type != dravivioTrainingType.Unspecify)
            {
                string activityType = Type.ToString().ToLower();
                parameters.Add(new dravivioApiOperation<dravivioSponsorship>.QueryParameter("activitytype", activityType));
            }
            // activityid is only added when an id was given, and its text comes from
            // dravivioJsonConvertor.Format.
            if (Id.HasValue)
            {
                parameters.Add(new dravivioApiOperation<dravivioSponsorship>.QueryParameter("activityid", dravivioJsonConvertor.Format(Id)));
            }
        }


        protected override dravivioSponsorship ParseResult(System.Net.Json.JsonObjectCollection json)
        {
            dravivioSponsorship sponsorship = new dravivioSponsorship();
            string type = dravivioJsonConvertor.GetString(json, "activitytype", null);
            // The server's "default" maps to Unspecify. Any other value has to parse
            // case-insensitively as a dravivioTrainingType, or Enum.Parse throws.
            if (type == "default")
            {
                sponsorship.Type = dravivioTrainingType.Unspecify;
            }
            else
            {
                sponsorship.Type = (dravivioTrainingType)Enum.Parse(typeof(dravivioTrainingType), type, true);
            }
            string content = dravivioJsonConvertor.GetString(json, "contenttype", null);

            // Parsed case-insensitively. If GetString returns null because contenttype is absent,
            // Enum.Parse throws.
            sponsorship.ContentType = (dravivioContentType)Enum.Parse(typeof(dravivioContentType), content, true);
            // These three default to null when GetString falls back to its default argument, so
            // consumers must allow for null.
            sponsorship.ContentUrl = dravivioJsonConvertor.GetString(json, "contenturl", null);
            sponsorship.SponsorUrl = dravivioJsonConvertor.GetString(json, "sponsorurl", null);
            sponsorship.Text = dravivioJsonConvertor.GetString(json, "text", null);
            return sponsorship;
        }
    }
}
