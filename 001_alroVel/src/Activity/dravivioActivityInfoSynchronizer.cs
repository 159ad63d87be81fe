/*
 * Reconciles the local list of activity summaries with the server's list. Synchronize takes the
 * list from ObjectForSynchronization and starts a find operation, and opFind_onFinish merges its
 * result. Matched entries are updated and unmatched server entries are added. Server-side
 * deletions are removed and reported through ActivitiesRemoved. A synchronization counts as
 * running while opFind is set, and DeallocOperations unhooks and clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Api;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Activity
{
	public class dravivioActivityInfoSynchronizer : dravivioSynchronizer
	{
		dravivioApiOperationFindActivity opFind;
		dravivioSynchronizableCollection<dravivioActivityInfo> infoList;

		private dravivioWeakEvent<EventHandler<List<dravivioActivityInfo>>> _ActivitiesRemoved;
		
		/// <summary>
		///  Occurs when activities have been removed from the local list because they are no longer on the server.
		/// </summary>
		public event EventHandler<List<dravivioActivityInfo>> ActivitiesRemoved
		{
			add { _ActivitiesRemoved += value; }
			remove { _ActivitiesRemoved -= value; }
		}
		
		public dravivioActivityInfoSynchronizer()
		{
		}

		protected override void DeallocOperations()
		{
			if (opFind != null)
			{
				opFind.onFinish -= opFind_onFinish;
				opFind = null;
			}
		}

		public override bool SynchronizationRunning
		{
			get
			{
				return opFind != null;
			}
		}

		private void opFind_onFinish(dravivioApiOperation op)
		{
			if (!op.Success)
			{
				SynchronizationFail();
				return;
			}
			List<dravivioActivityInfo> local = new List<dravivioActivityInfo>(infoList);

			foreach (dravivioActivityInfo info in opFind.Result)
			{
				// Matches by id, or a local-only record by a start time within two seconds, so
				// that an uploaded local entry is linked to its server copy instead of being
				// duplicated.
				dravivioActivityInfo found = local.FirstOrDefault(delegate(dravivioActivityInfo i)
				{
					return i.Id == info.Id || i.CreatedLocally && i.IsAboutSame(info);
				});

				if (found == null)
				{
					infoList.Add(info);
				}
				else
				{
					found.Update(info);
					// Removing the match stops it from pairing with a second server record;
					// whatever is left in local at the end had no server counterpart.
					local.Remove(found);
				}
			}

			// Records created locally are kept even though the server has no copy of them.
			List<dravivioActivityInfo> removedActivities = local.Where(i => !i.CreatedLocally).ToList();
			infoList.RemoveAll((i) => removedActivities.Contains(i));

			if (removedActivities.Count > 0)
			{
				CallEvent(_ActivitiesRemoved, this, removedActivities);
			}

			infoList.SaveWithoutSynchronization();
			SynchronizationSucceed();
		}

		public override bool Synchronize()
		{
			infoList = ObjectForSynchronization as dravivioSynchronizableCollection<dravivioActivityInfo>;

			if (!base.Synchronize())
			{
				return false;
			}

			opFind = new dravivioApiOperationFindActivity(infoList.ListOwner);
			opFind.onFinish += opFind_onFinish;
			opFind.Start();

			return true;
		}
	}
}
