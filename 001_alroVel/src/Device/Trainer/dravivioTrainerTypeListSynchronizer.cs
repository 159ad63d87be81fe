/*
 * Runs one catalogue download for a trainer list. Synchronize passes the base gate, creates the
 * get operation for the list's owner and starts it. OpGet_onFinish then reports failure, or merges
 * the result into the list by Id, saves it without starting another synchronization and reports
 * success. The operation reference doubles as the running flag, and DeallocOperations detaches the
 * handler and clears that reference.
 */
using alroVel.Api;
using alroVel.Device.Trainer;
using alroVel.Synchronization;

namespace alroVel.Device.Trainer
{
    public class dravivioTrainerTypeListSynchronizer : dravivioSynchronizer
    {
        private dravivioTrainerTypeList _trainerList;

        private dravivioApiOperationGetTrainers opGet;

        public dravivioTrainerTypeListSynchronizer(dravivioTrainerTypeList trainerList) : base(trainerList)
        {
            _trainerList = trainerList;
        }

        protected override void DeallocOperations()
        {
            if (opGet != null)
            {
                opGet.onFinish -= OpGet_onFinish;
                opGet = null;
            }
        }

        public override bool SynchronizationRunning => opGet != null;

        private void OpGet_onFinish(dravivioApiOperation op)
        {
            if (!op.Success)
            {
                SynchronizationFail();
                return;
            }

            var r = ((dravivioApiOperationGetTrainers)op).Result;
            _trainerList.Update(r);

            _trainerList.SaveWithoutSynchronization();

            SynchronizationSucceed();
        }

        public override bool Synchronize()
        {
            if (!base.Synchronize())
                return false;

            opGet = new dravivioApiOperationGetTrainers(_trainerList.ListOwner);
            // Subscribing before Start ensures that a completion raised during Start is not
            // missed.
            opGet.onFinish += OpGet_onFinish;
            opGet.Start();
            return true;
        }
    }
}
