/*
 * Builds notification objects from server JSON: ParseNotifications hands each element of an array
 * to ParseNotification through dravivioJsonConvertor.ParseList.
 */
namespace alroVel.Notification
{
    using System.Collections.Generic;
    using System.Net.Json;
    using Api;

    public static class dravivioNotificationFactory
    {
        public static List<dravivioNotification> ParseNotifications(JsonArrayCollection jsonArray)
        {
            return dravivioJsonConvertor.ParseList(jsonArray, j => ParseNotification(j));
        }

        /// <summary>
        /// Each field reads its own key and falls back to 0, false, null or default(DateTime) when
        /// the key is missing, so a notification without notificationid gets Id 0 and one without
        /// isread counts as unread.
        /// </summary>
        public static dravivioNotification ParseNotification(JsonObjectCollection json)
        {
            return new dravivioNotification
            {
                Id = dravivioJsonConvertor.GetInt(json, "notificationid", 0),
                TypeId = dravivioJsonConvertor.GetInt(json, "typeid", 0),
                Title = dravivioJsonConvertor.GetString(json, "title", null),
                Text = dravivioJsonConvertor.GetString(json, "text", null),
                Created = dravivioJsonConvertor.GetDateTime(json, "created", default(System.DateTime)),
                ActiveTo = dravivioJsonConvertor.GetDateTime(json, "activeto", default(System.DateTime)),
                IsRead = dravivioJsonConvertor.GetBool(json, "isread", false),
                Value = dravivioJsonConvertor.GetString(json, "value", null),
                WebUrl = dravivioJsonConvertor.GetString(json, "weburl", null),
                LogoUrl = dravivioJsonConvertor.GetString(json, "logourl", null),
            };
        }
    }
}
