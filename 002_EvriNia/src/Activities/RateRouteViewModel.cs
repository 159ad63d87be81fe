/*
 * Collects a rating and an optional comment for one route and sends them through the backend's
 * route manager. DoLoad publishes RequestContentMessage("rating"), and the SetRateRouteMessage
 * reply supplies the route id and a completion callback. RatingSet stores the rating chosen on a
 * panel. Send posts the rating and comment, calls the callback with "summary", and then publishes
 * an info or error notification depending on the result.
 */
using System;
using System.Runtime.CompilerServices;
using Caliburn.Micro;
using alroVel;
using alroVel.Route;
using alroVel.User;
using EvriNia.Activities.Messages;
using EvriNia.Main;
using EvriNia.Routes;
using Action = System.Action;

namespace EvriNia.Activities {
    public class RateRouteViewModel : SubscribedViewModelBase,
        IHandle<SetRateRouteMessage> {
        /// <summary>
        /// Upper bound enforced by the Comment setter and shown as the denominator in
        /// CommentLength.
        /// </summary>
        private const int COMMENT_LENGTH_LIMIT = 2000;

        private int routeId;
        private int rating;
        private readonly dravivioUser loggedUser;
        private dravivioRouteManager routeManager;
        private Action<string> ratingCompletedAction;

        private string _comment = string.Empty;
        public string Comment {
            get {
                return _comment;
            }
            set {
                // An over-long value is dropped entirely, not truncated. For example, a
                // 1999-character comment plus 5 pasted characters stays at 1999 characters, and no
                // change is raised.
                if (value.Length > COMMENT_LENGTH_LIMIT) {
                    return;
                }
                _comment = value;
                NotifyOfPropertyChange(() => Comment);
                // CommentLength and ShowPlaceholder are derived from Comment, so they must be
                // re-raised here for the view to refresh.
                NotifyOfPropertyChange(() => CommentLength);
                NotifyOfPropertyChange(() => ShowPlaceholder);
            }
        }

        public bool ShowPlaceholder {
            get {
                return Comment.Length == 0;
            }
        }

        public bool DoNotShow {
            get {
                return Properties.Settings.Default.DoNotShowRouteRating;
            }
            // Every assignment writes the setting and saves it at once, so the choice persists
            // across runs.
            set {
                Properties.Settings.Default.DoNotShowRouteRating = value;
                Properties.Settings.Default.Save();
                NotifyOfPropertyChange(() => DoNotShow);
            }
        }

        public string CommentLength {
            get {
                // Produces text such as "12/2000".
                return $"{Comment.Length}/{COMMENT_LENGTH_LIMIT}";
            }
        }

        public RateRouteViewModel() {
            // Both values are taken from the backend once, at construction.
            loggedUser = IoC.Get<dravivioApplicationBackend>().LoggedUser;
            routeManager = IoC.Get<dravivioApplicationBackend>().Routes;
        }

        protected override void DoLoad() {
            base.DoLoad();
            _messenger.PublishOnUIThread(new RequestContentMessage("rating"));
        }

        /// <summary>
        /// Until this is called, rating keeps its default of 0, and Send would post 0.
        /// </summary>
        public void RatingSet(RatingPanel panel) {
            rating = panel.Rating;
        }

        /// <summary>
        /// Handle must have run first so that routeId and the callback are set. The callback runs
        /// whether or not AddComment succeeded, and before the notification is published.
        /// </summary>
        public async void Send() {
            var success = await routeManager.AddComment(routeId, rating, Comment);
            ratingCompletedAction("summary");
            _messenger.PublishOnUIThread(
                success ? NotificationMessage.Info(Resources.txtCommentAdded)
                : NotificationMessage.Error(Resources.txtCommentError)
            );
        }

        /// <summary>
        /// This is the reply to the request published in DoLoad.
        /// </summary>
        public void Handle(SetRateRouteMessage message) {
            routeId = message.RouteId;
            ratingCompletedAction = message.RatingCompletedAction;
        }
    }
}
