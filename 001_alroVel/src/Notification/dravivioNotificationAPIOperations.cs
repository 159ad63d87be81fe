/*
 * Two notification calls to the server that share the dravivioApiOperation pattern. Each type
 * supplies its HTTP method, URI and query parameters, and the base operation is left to send the
 * request. Marking a notification as read sends a PUT and expects no typed result. The pending
 * call uses the base type's default method and parses the returned JSON array into notifications.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Json;
using System.Xml.Serialization;
using alroVel.Api;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Notification
{
    /// <summary>
    /// Marks a single notification as read. Both its id and its type id are sent, so the
    /// notification must have both set.
    /// </summary>
    public class dravivioApiOperationMarkAsReadNotification : dravivioApiOperation
    {
        /// <summary>
        /// The notification is held until SetUpParameters runs, and is exposed through Notification
        /// so a finish handler can tell which notification was marked.
        /// </summary>
        dravivioNotification _notification;

        public dravivioApiOperationMarkAsReadNotification(dravivioUser loggedUser, dravivioNotification notification)
            : base(loggedUser)
        {
            _notification = notification;
        }

        protected override HttpMethod HttpMethod
        {
            get
            {
                return HttpMethod.Put;
            }
        }

        protected override string MethodUri
        {
            get
            {
                return "/user/notifications/markasread";
            }
        }

        protected override void SetUpParameters()
        {
            // Id and TypeId are sent as separate query parameters, using their default ToString
            // text.
            parameters.Add(new dravivioApiOAuthBase.QueryParameter("notificationid", _notification.Id.ToString()));
            parameters.Add(new dravivioApiOAuthBase.QueryParameter("typeid", _notification.TypeId.ToString()));
        }

        public dravivioNotification Notification
        {
            get
            {
                return _notification;
            }
        }
    }

    /// <summary>
    /// Gets the user's pending notifications as a list. The JSON array reply is turned into
    /// notifications by dravivioNotificationFactory.
    /// </summary>
    public class dravivioApiOperationPendingNotifications : dravivioApiOperation<List<dravivioNotification>>
    {
        /// <summary>
        /// This Id is never assigned or sent; the pending list needs no parameters.
        /// </summary>
        private int Id { get; set; }

        public dravivioApiOperationPendingNotifications(dravivioUser loggedUser)
            : base(loggedUser)
        {
            
        }

        protected override string MethodUri
        {
            get
            {
                return "/user/notifications/pending";
            }
        }

        /// <summary>
        /// Left empty on purpose, so no query parameters are added.
        /// </summary>
        protected override void SetUpParameters()
        {
        }

        protected override List<dravivioNotification> ParseResultArray(JsonArrayCollection jsonArray)
        {
            return dravivioNotificationFactory.ParseNotifications(jsonArray);
        }
    }
}
