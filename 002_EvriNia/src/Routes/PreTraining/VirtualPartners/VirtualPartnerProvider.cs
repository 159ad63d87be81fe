/*
 * Supplies pages of route records for data virtualization. Each page is fetched asynchronously
 * through the virtual partner manager and filtered by UserName.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using alroVel.Training.VirtualPartner;
using alroVel.Route.RouteRecords;

using EvriNia.Helper.DataVirtualization;

namespace EvriNia.Routes.PreTraining.VirtualPartners
{
    class VirtualPartnerProvider : IItemsProvider<dravivioRouteRecord>
    {
        // == PROPERTIES ==
        internal dravivioVirtualPartnerManager PartnerManager { get; set; }
        internal string UserName { get; set; }

        // == FUNCTIONS ==
        public async Task<IList<dravivioRouteRecord>> FetchRange(int offset, int pageSize)
        {
            // Returns null without a PartnerManager; offset and pageSize go straight to
            // SearchAsync, and a null UserName is placed in the filter as it is.
            return PartnerManager == null ? null : await PartnerManager.SearchAsync(new dravivioApiOperationGetRouteRecords.Filter { UserName = UserName }, offset, pageSize);
        }
    }
}
