/*
 * Synchronizes one route's detail with the server. Synchronize proceeds only if the base class
 * allows it, then starts a route-detail API operation for the route's overview ID. The finish
 * handler either reports failure or copies the result into the route and saves it. The pending
 * operation field doubles as the running flag.
 */
namespace alroVel.Route
{
	using alroVel.Api;
	using alroVel.Synchronization;
	using System;

	public class dravivioRouteDetailSynchronizer : dravivioSynchronizer
	{
		private dravivioApiOperationRouteDetail opGetDetail;
		private dravivioRoute route;

		public dravivioRouteDetailSynchronizer(dravivioRoute routeToSync) : base(routeToSync)
		{
			this.route = routeToSync;
		}

		protected virtual dravivioRouteFindRequest BuildFindrequest()
		{
			return new dravivioRouteFindRequest();
		}

		/// <summary>
		/// Unhooks the finish handler before dropping the operation, so a late completion no longer
		/// reaches this synchronizer; clearing the field also makes SynchronizationRunning false.
		/// </summary>
		protected override void DeallocOperations()
		{
			if (opGetDetail != null)
			{
				opGetDetail.onFinish -= opGetDetail_onFinish;
				opGetDetail = null;
			}
		}

		public override Boolean SynchronizationRunning
		{
			get
			{
				return opGetDetail != null;
			}
		}

		private void opGetDetail_onFinish(dravivioApiOperation op)
		{
			if (!op.Success)
			{
				SynchronizationFail();
				return;
			}
			route.UpdateFromObject(opGetDetail.Result);
			route.SaveWithoutSynchronization();

			SynchronizationSucceed();
		}

		public override Boolean Synchronize()
		{
			if (!base.Synchronize())
				return false;

			opGetDetail = new dravivioApiOperationRouteDetail(route.Owner, route.OverView.ID);
			opGetDetail.onFinish += opGetDetail_onFinish;
			opGetDetail.Start();

			return true;
		}
	}
}
