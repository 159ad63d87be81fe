/*
 * Synchronizes licences by fetching the product list from the server. Synchronize starts the
 * request without awaiting it. The finish handler replaces the local list, saves it without
 * starting another sync, and reports success or failure to the base class.
 */
using System.Collections.Generic;
using alroVel.Synchronization;

namespace alroVel.Brarelio
{
    public class dravivioDashboardSynchronizer : dravivioSynchronizer
    {
        private dravivioBrarelioLicences _licences;

		private dravivioApiOperationGetBrarelioLicences _opGet = null;
		public dravivioDashboardSynchronizer(dravivioBrarelioLicences licences) : base(licences)
		{
            _licences = licences;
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
        /// A sync counts as running from the start of the request until DeallocOperations clears
        /// _opGet.
        /// </summary>
        public override bool SynchronizationRunning => (_opGet != null);

        private void OpGet_onFinish(alroVel.Api.dravivioApiOperation op)
		{
			if (!op.Success || _opGet.Result == null)
			{
				SynchronizationFail();
				return;
			}

            List<string> loaded = _opGet.Result;
            _licences.Update(loaded);
            _licences.SaveWithoutSynchronization();
            SynchronizationSucceed();
        }

		public override bool Synchronize()
		{
			if (!base.Synchronize())
				return false;

			_opGet = new dravivioApiOperationGetBrarelioLicences(_licences.Owner);
			_opGet.onFinish += OpGet_onFinish;
			_opGet.Start();

			return true;
		}
    }
}
