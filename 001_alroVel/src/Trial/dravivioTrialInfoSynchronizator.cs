/*
 * Fetches the trial period from the API for this machine's hardware fingerprint and applies it to
 * the trial record. Synchronize starts one operation, and the non-null field marks the run as
 * active until DeallocOperations detaches the handler and clears it.
 */
using alroVel.Api;
using alroVel.Device;
using alroVel.Synchronization;

namespace alroVel.Trial {
	public class dravivioTrialInfoSynchronizator : dravivioSynchronizer {
		private dravivioApiOperationGetTrialPeriod opGetTrial;
		private dravivioTrialInfo _trial;

		public dravivioTrialInfoSynchronizator(dravivioTrialInfo trial)
			: base(trial)
		{
			_trial = trial;
		}

		protected override void DeallocOperations()
		{
			if (opGetTrial != null)
			{
				opGetTrial.onFinish -= opGetTrial_onFinish;
				opGetTrial = null;
			}
		}

		public override bool SynchronizationRunning
		{
			get { return opGetTrial != null; }
		}

		private void opGetTrial_onFinish(dravivioApiOperation op)
		{
			if (op.Success == false) {
				SynchronizationFail();
				return;
			}
			// On success the result is applied and saved before success is reported; a failed
			// operation changes nothing.
			_trial.UpdateNow(opGetTrial.Result);
			_trial.SaveWithoutSynchronization();
			SynchronizationSucceed();
		}

		public override bool Synchronize()
		{
			if (!base.Synchronize())
				return false;
			opGetTrial = new dravivioApiOperationGetTrialPeriod(dravivioHwFingerPrint.FingerPrint());
			// The handler is attached before Start so a finish during Start is still caught.
			opGetTrial.onFinish += opGetTrial_onFinish;
              opGetTrial.Start();
			return true;
		}
	}
}
