/*
 * Manages the logged user's challenges. The base constructor creates the summary list and calls
 * the abstract SetupContainers, which must assign _container; it then loads the stored list
 * through it. The list syncs on its own period: its synchronizer downloads the summaries, merges
 * them by ID and saves them, and the file storage rewrites Challenges.xml on every save. Details,
 * registration and invitations run one API operation each and update the local objects only when
 * the call succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using alroVel.Api;
using alroVel.IO;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Challenge
{
    /// <summary>
    /// The logged user's challenges: the list synced from /challenges/list every 2 hours and kept
    /// on disk, details downloaded on demand and kept in memory, registration and invitations.
    /// </summary>
    public abstract class dravivioChallengeManager : dravivioSynchronizationContainer
    {
        private readonly dravivioUser _user;
        private readonly dravivioChallengeInfoList _infos;
        /// <summary>
        /// Kept only in memory, keyed by challenge id; locked because downloads finish after awaits
        /// that may resume on other threads.
        /// </summary>
        private readonly Dictionary<int, dravivioChallenge> _details = new Dictionary<int, dravivioChallenge>();
        /// <summary>
        /// Must be assigned by SetupContainers, since the constructor uses it straight afterwards.
        /// </summary>
        protected dravivioStorageManager<dravivioChallengeInfo> _container;

        private dravivioWeakEvent<GenericValueAction<dravivioChallenge>> _ChallengeDownloadFinished;
        /// <summary>
        /// Raised after BeginDownloadChallengeDetail with the challenge, or null when it failed.
        /// </summary>
        public event GenericValueAction<dravivioChallenge> ChallengeDownloadFinished
        {
            add { _ChallengeDownloadFinished += value; }
            remove { _ChallengeDownloadFinished -= value; }
        }

        protected dravivioChallengeManager(dravivioUser user)
        {
            _user = user;
            _infos = new dravivioChallengeInfoList(user);
            // A virtual call from the base constructor: the override runs before the subclass
            // constructor body, and may rely only on what is already set here, such as
            // ChallengeInfos.
            SetupContainers();
            _container.LoadPersistantStorage(_infos);
        }

        protected abstract void SetupContainers();

        public dravivioChallengeInfoList ChallengeInfos
        {
            get { return _infos; }
        }

        public override dravivioISynchronizable[] SubSyncObjects
        {
            get { return new dravivioISynchronizable[] { _infos }; }
        }

        public override void Save()
        {
            // The list is written locally without starting a synchronization before the base save.
            _infos.SaveWithoutSynchronization();
            base.Save();
        }

        public dravivioChallengeInfo GetChallengeInfoById(int id)
        {
            // Searches a snapshot, so a sync that changes the list meanwhile does not break the
            // search.
            return _infos.ToArray().FirstOrDefault(c => c.ID == id);
        }

        public dravivioChallenge GetChallengeByID(int id)
        {
            lock (_details)
            {
                dravivioChallenge challenge;
                _details.TryGetValue(id, out challenge);
                return challenge;
            }
        }

        public async Task BeginDownloadChallengeDetail(int id)
        {
            var op = new dravivioApiOperationChallengeDetail(_user, id);
            await op.Start();
            // On failure challenge is null, nothing is stored, and listeners still get the event
            // with null.
            dravivioChallenge challenge = op.Success ? op.Result : null;
            if (challenge != null)
            {
                lock (_details)
                {
                    // A newer download replaces the stored detail with the same id.
                    _details[id] = challenge;
                }
                // the listed summary takes the fresher values of the detail
                var info = GetChallengeInfoById(id);
                if (info != null)
                {
                    info.Update(challenge.Info);
                    _infos.SaveWithoutSynchronization();
                }
            }
            // Raised on success and failure alike, so waiting screens always hear back.
            CallEvent(_ChallengeDownloadFinished, challenge);
        }

        public async Task<bool> RegisterToChallenge(dravivioChallengeInfo challenge)
        {
            var op = new dravivioApiOperationChallengeRegister(_user, challenge.ID);
            await op.Start();
            if (!op.Success)
                return false;
            // Marked and saved locally at once instead of waiting for the next list sync; a failed
            // call changes nothing.
            challenge.IsSigned = true;
            _infos.SaveWithoutSynchronization();
            return true;
        }

        public async Task<bool> SendChallengeInvitation(int challengeId, dravivioChallengeFriendInfo friend)
        {
            var op = new dravivioApiOperationChallengeInvite(_user, challengeId, friend.UserID);
            await op.Start();
            if (!op.Success)
                return false;
            // Only the given friend object is marked, and nothing is saved.
            friend.IsInvited = true;
            return true;
        }
    }

    public class dravivioChallengeFileBasedManager : dravivioChallengeManager
    {
        public dravivioChallengeFileBasedManager(dravivioUser user)
            : base(user)
        {
        }

        protected override void SetupContainers()
        {
            _container = new dravivioChallengeInfoListFileStorageManager(ChallengeInfos);
        }
    }

    public class dravivioChallengeInfoList : dravivioSynchronizableCollection<dravivioChallengeInfo>
    {
        public dravivioChallengeInfoList(dravivioUser owner)
            : base(owner)
        {
        }

        public override TimeSpan SynchronizationPeriod
        {
            get { return TimeSpan.FromHours(2); }
        }

        protected override void CreateSynchronizer()
        {
            _synchronizer = new dravivioChallengeInfoListSynchronizer(this);
        }

        public void Update(IEnumerable<dravivioChallengeInfo> downloaded)
        {
            // Downloaded summaries are matched to the stored ones by ID and merged with
            // dravivioChallengeInfo.Update.
            Update(downloaded, c => c.ID, (c, o) => c.Update(o));
        }
    }

    public class dravivioChallengeInfoListSynchronizer : dravivioSynchronizer
    {
        private readonly dravivioChallengeInfoList _list;
        private dravivioApiOperationChallengeList _opGet;

        public dravivioChallengeInfoListSynchronizer(dravivioChallengeInfoList list)
            : base(list)
        {
            _list = list;
        }

        protected override void DeallocOperations()
        {
            if (_opGet != null)
            {
                _opGet.onFinish -= OpGet_onFinish;
                _opGet = null;
            }
        }

        /// <summary>
        /// Counts as running from Synchronize until DeallocOperations clears the operation.
        /// </summary>
        public override bool SynchronizationRunning => _opGet != null;

        private void OpGet_onFinish(dravivioApiOperation op)
        {
            // op and _opGet are the same operation here, since only _opGet has this handler
            // attached.
            if (!op.Success || _opGet.Result == null)
            {
                SynchronizationFail();
                return;
            }
            // The merged list is saved before success is reported.
            _list.Update(_opGet.Result);
            _list.SaveWithoutSynchronization();
            SynchronizationSucceed();
        }

        public override bool Synchronize()
        {
            // When the base refuses, no operation is started and false is returned.
            if (!base.Synchronize())
                return false;
            _opGet = new dravivioApiOperationChallengeList(_list.ListOwner);
            // The handler is attached before Start. Start is not awaited; its result arrives
            // through onFinish, which Start always raises.
            _opGet.onFinish += OpGet_onFinish;
            _opGet.Start();
            return true;
        }
    }

    /// <summary>
    /// Writes the challenge list to Challenges.xml in the owner's data folder on every save.
    /// </summary>
    public class dravivioChallengeInfoListFileStorageManager : dravivioStorageManager<dravivioChallengeInfo>
    {
        private readonly FileInfo _saveFile;
        private readonly dravivioChallengeInfoList _list;

        public dravivioChallengeInfoListFileStorageManager(dravivioChallengeInfoList list)
        {
            _list = list;
            // One file per user, in the folder named by the owner's id.
            _saveFile = dravivioApplicationBackend.CreateUserDataSubdir(list.ListOwner.Id).CreateFileInfo("Challenges.xml");
            // Every save of the list rewrites the whole file.
            _list.onSave += List_onSave;
        }

        private void List_onSave(dravivioIStorable storageObject)
        {
            dravivioFileLoader<dravivioChallengeInfo[]>.SaveToFile(_saveFile.FullName, _list.ToArray());
        }

        public override void LoadPersistantStorage(dravivioCollectionNotificator<dravivioChallengeInfo> itemsList)
        {
            var loaded = dravivioFileLoader<dravivioChallengeInfo[]>.LoadFromFile(_saveFile.FullName);
            // When nothing could be loaded, the list is left as it is; the base loader still runs.
            if (loaded != null)
                itemsList.AddRange(loaded);
            base.LoadPersistantStorage(itemsList);
        }
    }
}
