/*
 * Runs one synchronization pass for a user profile as a chain of completion callbacks. Synchronize
 * fetches the server profile. Its handler compares the server's UpdateTimestamp with the local one
 * and takes one of three paths: push local changes with dravivioApiOperationUpdateUser; pull the
 * server copy and then download power and heart-rate zones one after the other; or, when the
 * stamps match, just refresh local fields. Each path ends in SynchronizationSucceed, or in
 * SynchronizationFail as soon as an operation fails. The handlers share the operation fields and
 * setTimeStamp. DeallocOperations detaches the handlers and resets that state.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using alroVel.Synchronization;

using alroVel.User.Bike;

using alroVel.Device;
using alroVel.User.Social;
using alroVel.User.Friend;
using alroVel.Api;
using alroVel.Cache;
using alroVel.Device.Mock;
using alroVel.User.Subscription;
using alroVel.Properties;
using alroVel.User.Login;

namespace alroVel.User
{
    public class dravivioUserSynchronizer : dravivioSynchronizer
    {
        dravivioUser user;
        dravivioApiOperationGetUserProfile opGetProfile;
        dravivioApiOperationUpdateUser opSetProfile;

        /// <summary>
        /// Server timestamp held back during a pull until both zone downloads have finished; -1
        /// means there is no stamp to apply.
        /// </summary>
        long setTimeStamp;

        /// <summary>
        /// Pending zone downloads in run order. The head is started, removed when it finishes, and
        /// then the new head is started, so only one download runs at a time.
        /// </summary>
        List<dravivioApiOperation> operationsZones = new List<dravivioApiOperation>();


        public dravivioUserSynchronizer(dravivioUser usr)
            : base(usr)
        {
            user = usr;
        }

        protected override void DeallocOperations()
        {
            if (opGetProfile != null) {
                opGetProfile.onFinish -= opGetProfile_onFinish;
                opGetProfile = null;
            }

            if (opSetProfile != null) {
                opSetProfile.onFinish -= opSetProfile_onFinish;
                opSetProfile = null;
            }

            foreach (dravivioApiOperation op in operationsZones) {
                op.onFinish -= opZone_onFinish;
            }
            operationsZones.Clear();

            // Back to -1, the value opZone_onFinish treats as "no stamp to commit".
            setTimeStamp = -1;
        }
        private void opZone_onFinish(dravivioApiOperation op)
        {
            // A failed zone download fails the whole pass. The list is not trimmed here, so the
            // remaining entries stay until DeallocOperations clears them.
            if (!op.Success) {
                SynchronizationFail();
                return;
            }

            dravivioApiOperationGetZonesProfile opZone = op as dravivioApiOperationGetZonesProfile;
            if (opZone != null) {


                // GetZonesSettingsByType creates default power or heart-rate settings when none
                // exist, so setting is not left null for these two types.
                dravivioUserZonesSettings setting = user.GetZonesSettingsByType(opZone.ZoneType);
                dravivioUserZonesList newZones = opZone.Result.Zones;
                // An empty server list does not overwrite the stored zones. It is only logged, and
                // the existing or default zones stay in use.
                if (newZones.Count > 0) {
                    setting.Zones.Update(newZones);
                } else {
                    dravivioLogger.GetLogger(this).Error("Empty zones for user:" + user.Id);
                }
            }

            operationsZones.Remove(op);

            // Both downloads are done. Only now is the held server stamp written, so the local
            // UpdateTimestamp matches the server's only after the profile and both zone sets have
            // been applied.
            if (operationsZones.Count == 0) {

                if (setTimeStamp <= 0) {
                    dravivioLogger.GetLogger(this).Error("opZone_onFinish wrong setTimeStamp");
                } else {
                    user.UpdateTimestamp = setTimeStamp;
                    user.SaveWithoutSynchronization();
                }

                SynchronizationSucceed();

            } else {
                // Starts the next queued download; in the power-then-heart-rate pair, this is the
                // heart-rate request.
                operationsZones[0].Start();
            }
        }

        public override bool SynchronizationRunning
        {
            get { return opGetProfile != null || opSetProfile != null || operationsZones.Count > 0; }
        }

        public override bool Synchronize()
        {
            // The base class decides whether a pass may start. If it refuses, no operation is
            // created and false is returned.
            if (!base.Synchronize()) {
                return false;
            }

            opGetProfile = new dravivioApiOperationGetUserProfile(user, dravivioHwFingerPrint.FingerPrint(), dravivioHwFingerPrint.MachineName());
            opGetProfile.onFinish += new dravivioApiOperation.OAuthOperationAction(opGetProfile_onFinish);
            opGetProfile.Start();

            return true;
        }

        private void opGetProfile_onFinish(dravivioApiOperation op)
        {
            if (!op.Success) {
                SynchronizationFail();
                return;
            }

            // The subscription is created only if absent, because the dravivioUser setter rejects
            // assigning a different instance once one is set.
            if (user.Subscription == null) {
                user.Subscription = new dravivioUserSubscription(user);
            }

            // The subscription is checked against the server copy on every successful fetch,
            // whichever branch follows.
            user.Subscription.VerifyNow(opGetProfile.Result.Subscription);
            user.Subscription.ClearLastSynchronizationTimestamp(true);
            user.Subscription.SaveWithoutSynchronization();

            setTimeStamp = -1;

            // The timestamps decide the direction. With server 100 and local 120, the local edits
            // are newer and are pushed. With server 150 and local 120, the server copy wins and is
            // pulled. With equal stamps, local fields are refreshed from the server and the pass
            // finishes at once.
            if (opGetProfile.Result.UpdateTimestamp < user.UpdateTimestamp) {
                opSetProfile = new dravivioApiOperationUpdateUser(user, dravivioHwFingerPrint.FingerPrint(), dravivioHwFingerPrint.MachineName());
                opSetProfile.onFinish += new dravivioApiOperation.OAuthOperationAction(opSetProfile_onFinish);
                opSetProfile.Start();
            } else if (opGetProfile.Result.UpdateTimestamp > user.UpdateTimestamp) {

                user.UpdateFromObject(opGetProfile.Result);
                // The local stamp is set to 0 and saved before the zone downloads start. If a
                // download then fails, the stamp stays 0, so the next pass sees the server as
                // newer and pulls again.
                user.UpdateTimestamp = 0;
                user.AvatarChanged = false;
                setTimeStamp = opGetProfile.Result.UpdateTimestamp;
                user.SaveWithoutSynchronization();

                dravivioURLCache cache = dravivioURLCache.LastInstance;
                // The profile may have brought a different avatar, so the cached data for the
                // avatar URL is invalidated.
                cache.InvalidateURL(user.AvatarURL);

                dravivioApiOperationGetZonesProfile opPower = new dravivioApiOperationGetZonesProfile(user, dravivioUserZonesSettings.dravivioUserZonesSettingsType.Power);
                opPower.onFinish += opZone_onFinish;
                operationsZones.Add(opPower);

                dravivioApiOperationGetZonesProfile op2 = new dravivioApiOperationGetZonesProfile(user, dravivioUserZonesSettings.dravivioUserZonesSettingsType.HeartRate);
                op2.onFinish += opZone_onFinish;
                operationsZones.Add(op2);

                // Only the power request starts now; opZone_onFinish starts the heart-rate request
                // after it.
                opPower.Start();
            } else {
                user.UpdateFromObject(opGetProfile.Result);
                user.SaveWithoutSynchronization();
                SynchronizationSucceed();
            }
        }

        private void opSetProfile_onFinish(dravivioApiOperation op)
        {
            if (!op.Success) {
                SynchronizationFail();
                return;
            }

            // The number the update returns becomes the local UpdateTimestamp. AvatarChanged is
            // cleared so the next push does not upload the same avatar again.
            user.UpdateTimestamp = opSetProfile.Result;
            user.AvatarChanged = false;
            user.SaveWithoutSynchronization();
            SynchronizationSucceed();
        
        }
    }
}
