/*
 * Fetches a route's records from the API and replaces the list's contents with them. Synchronize
 * first asks the base class whether to proceed, then starts a get-records operation and subscribes
 * to its finish event. The handler clears and refills the list on success, or reports failure and
 * leaves the list as it was. SynchronizationRunning is true while an operation is held.
 */
using alroVel.Api;
using alroVel.Device;
using alroVel.Synchronization;


namespace alroVel.Route.RouteRecords
{
    public class dravivioRouteRecordListSynchronizer : dravivioSynchronizer
    {
        dravivioApiOperationGetRouteRecords opGetRecords;
        dravivioRouteRecordList recordList;

        public dravivioRouteRecordListSynchronizer(dravivioRouteRecordList list) : base(list)
        {
            recordList = list;
        }

        protected override void DeallocOperations()
        {
            // Unsubscribing and dropping the operation makes SynchronizationRunning false.
            if(opGetRecords != null)
            {
                opGetRecords.onFinish -= opFind_onFinish;
                opGetRecords = null;
            }
        }

        public override bool SynchronizationRunning
        {
            get
            {
                return opGetRecords != null;
            }
        }

        void opFind_onFinish(dravivioApiOperation op)
        {
            if(!op.Success)
            {
                SynchronizationFail();
                return;
            }
            // Clear followed by AddRange replaces the whole list with the fetched records.
            recordList.Clear();
            recordList.AddRange(opGetRecords.Result);
            SynchronizationSucceed();
        }

        public override bool Synchronize()
        {
            if(!base.Synchronize())
                return false;

            // showPower stays true unless the owner's trainer has a ResistanceContorollerDevice
            // and runs in SpeedToPower mode.
            bool showPower = true;
            if( recordList.ListOwner.DeviceManager != null &&
                recordList.ListOwner.DeviceManager.Trainer != null &&
                recordList.ListOwner.DeviceManager.Trainer.ResistanceContorollerDevice != null)
            {
                showPower = recordList.ListOwner.DeviceManager.Trainer.ControlType != dravivioDeviceTrainerMode.SpeedToPower;
            }

            opGetRecords = new dravivioApiOperationGetRouteRecords(recordList.ListOwner,
                recordList.Route.Id,
                true, showPower,
                null,
                20,
                0);
            // The handler is attached before Start, so the finish event is handled even if the
            // operation finishes at once.
            opGetRecords.onFinish += opFind_onFinish;
            opGetRecords.Start();
            return true;
        }
    }
}
