/*
 * Fetches route records for one route for the logged-in user, one page per call, and returns null
 * when the request fails. The synchronous variant asks for the first page of up to 100 records and
 * blocks on the task's Result until it completes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using alroVel.Route.RouteRecords;
using alroVel.User;

namespace alroVel.Training.VirtualPartner
{
  public class dravivioVirtualPartnerManager : dravivioEventRaiser
  {
    private int routeID;
    dravivioUser loggedUser;

    public dravivioVirtualPartnerManager(int routeID, dravivioUser loggedUser)
    {
      this.routeID = routeID;
      this.loggedUser = loggedUser;
    }

    public async Task<IList<dravivioRouteRecord>> SearchAsync(dravivioApiOperationGetRouteRecords.Filter filter, int offset, int pageSize)
    {
      dravivioApiOperationGetRouteRecords opGetRecords = new dravivioApiOperationGetRouteRecords(loggedUser, routeID, false, false, filter, pageSize, offset);
      await opGetRecords.Start();
      if (!opGetRecords.Success)
        return null;
      return opGetRecords.Result;
    }

    public IList<dravivioRouteRecord> SearchSynchronously(dravivioApiOperationGetRouteRecords.Filter filter)
    {
      return SearchAsync(filter, 0, 100).Result;
    }
  }
}
