/*
 * Fetches the signed-in user's dashboard from the /user/dashboard endpoint and turns the JSON
 * response into a dashboard plus the notifications that came with it. The base operation hands the
 * response object to ParseResult. ParseResult reads promos, challenge infos, career tasks and
 * notifications each from its own key, so a missing key affects only that part. The notifications
 * are returned in full beside the dashboard, while the dashboard itself keeps only their unique
 * ids.
 */
namespace alroVel.Dashboard
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Api;
    using Challenge;
    using System.Net.Json;
    using Notification;
    using User;

    public class dravivioApiOperationGetDashboard : dravivioApiOperation<Tuple<dravivioDashboard, List<dravivioNotification>>>
    {
        public dravivioApiOperationGetDashboard(dravivioUser loggedUser)
            : base(loggedUser)
        {
        }

        protected override string MethodUri 
        {
            get { return "/user/dashboard"; }
        }

        /// <summary>
        /// The endpoint takes no extra parameters, so nothing is added here.
        /// </summary>
        protected override void SetUpParameters()
        {
        }

        protected override Tuple<dravivioDashboard, List<dravivioNotification>> ParseResult(JsonObjectCollection json)
        {
            var dashboard = new dravivioDashboard();

            JsonArrayCollection promoJsonList = json["promo"] as JsonArrayCollection;
            dashboard.Promos = dravivioJsonConvertor.ParseList(promoJsonList, j => ParsePromo(j));

            var challengeInfosJsonList = json["challenges"] as JsonArrayCollection;
            dashboard.ChallengeInfos = dravivioChallengeFactory.ParseChallengeInfos(challengeInfosJsonList);

            // Career tasks sit one level deeper, under career.tasks; when career is absent or is
            // not an object, the null list is passed to ParseList unchanged.
            JsonArrayCollection tasksJsonList = null;
            var tasksJsonObj = json["career"] as JsonObjectCollection;
            if (tasksJsonObj != null)
            {
                tasksJsonList = tasksJsonObj["tasks"] as JsonArrayCollection;
            }
            dashboard.CareerTasks = dravivioJsonConvertor.ParseList(tasksJsonList, j => ParseCareerTask(j));

            var notifications = dravivioNotificationFactory.ParseNotifications(json["notifications"] as JsonArrayCollection);
            // The dashboard stores ids only; the notification objects themselves reach the caller
            // as the second tuple item.
            dashboard.NotificationIds = notifications.Select(n => n.UniqueId).ToList();

            return Tuple.Create(dashboard, notifications);
        }

        private dravivioDashboardPromo ParsePromo(JsonObjectCollection json)
        {
            // A promo whose display_app is false yields null; a missing display_app counts as
            // true, so promos are kept unless the server says otherwise.
            if (!dravivioJsonConvertor.GetBool(json, "display_app", true))
            {
                return null;
            }

            var o = new dravivioDashboardPromo();
            o.Id = dravivioJsonConvertor.GetInt(json, "id", 0);
            o.TypeStr = dravivioJsonConvertor.GetString(json, "type", null);
            o.Title = dravivioJsonConvertor.GetString(json, "title", null);
            o.Created = dravivioJsonConvertor.GetDateTime(json, "created", default(System.DateTime));
            o.ActiveTo = dravivioJsonConvertor.GetDateTime(json, "activeto", default(System.DateTime));
            o.ImgUrl = dravivioJsonConvertor.GetString(json, "imgpanurl", null);
            if (string.IsNullOrEmpty(o.ImgUrl)) //fallback to imgurl
            {
                o.ImgUrl = dravivioJsonConvertor.GetString(json, "imgurl", null);
            }
            o.Link = dravivioJsonConvertor.GetString(json, "link", null);
            o.ActionValue = dravivioJsonConvertor.GetString(json, "actionvalue", null);

            return o;
        }

        /// <summary>
        /// Missing keys fall back to 0, false or null, so a task without taskid gets Id 0 and one
        /// without isfinished counts as unfinished.
        /// </summary>
        private dravivioUserCareerTask ParseCareerTask(JsonObjectCollection json)
        {
            return new dravivioUserCareerTask
            {
                Id = dravivioJsonConvertor.GetInt(json, "taskid", 0),
                TypeId = dravivioJsonConvertor.GetInt(json, "tasktypeid", 0),
                IsMultiTask = dravivioJsonConvertor.GetBool(json, "ismultitask", false),
                IsFinished = dravivioJsonConvertor.GetBool(json, "isfinished", false),
                UserValue = dravivioJsonConvertor.GetInt(json, "uservalue", 0),
                Value = dravivioJsonConvertor.GetInt(json, "value", 0),
                Description = dravivioJsonConvertor.GetString(json, "taskdescription", null),
            };
        }
    }
}
