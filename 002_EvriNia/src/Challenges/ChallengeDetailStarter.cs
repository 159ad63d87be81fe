/*
 * Opens the detail view of one challenge by publishing a navigation message on the UI thread.
 * Callers may pass a challenge info object, a numeric ID or an ID string; the string is parsed and
 * the number is looked up among challenge infos the manager already holds. A parse or lookup
 * failure is logged and published as an error notification instead of navigating.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Challenge;
using log4net;
using System.Reflection;
using EvriNia.Main;

namespace EvriNia.Challenges
{
    public class ChallengeDetailStarter
    {
        private readonly IEventAggregator _messenger;
        private dravivioChallengeManager _manager;

        public ChallengeDetailStarter()
        {
            _messenger = IoC.Get<IEventAggregator>();
            _manager = IoC.Get<dravivioChallengeManager>();
        }

        static private ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        /// <summary>
        /// Only infos already held by the manager are found; no download is started, so an unknown
        /// ID ends in DownloadFail.
        /// </summary>
        public void Start(int id)
        {
            var ci = _manager.GetChallengeInfoById(id);
            if(ci != null)
               Start(ci);
            else
            {
                DownloadFail(id);
            }
        }

        public void Start(string strId)
        {
            int id;
            // A string such as "12a" fails to parse and produces the error text "Challenge
            // id=12a".
            if (!int.TryParse(strId, out id))
            {
                NotifyError("Challenge id=" + strId);
                return;
            }
            Start(id);
        }

        public void Start(dravivioChallengeInfo challengeInfo)
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new ChallengeDetailView(challengeInfo)));
        }

        private void DownloadFail(int id)
        {
            log.Warn("Not found downloaded ChallengeInfo id=" + id);
            _messenger.PublishOnUIThread(NotificationMessage.Error(Resources.txtChallengeDownloadFailed));
        }

        private void NotifyError(string err)
        {
            log.Error(err);
            _messenger.PublishOnUIThread(NotificationMessage.Error(err));
        }
    }
}
