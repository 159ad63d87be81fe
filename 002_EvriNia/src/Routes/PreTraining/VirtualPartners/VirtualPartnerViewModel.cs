/*
 * Wraps one route record as a selectable virtual partner and captures the logged user at
 * construction. AverageSpeed converts the record's speed from metres per second using UnitHelper.
 * GetPartner returns the record itself, which PretrainingViewModel collects with
 * OfType<dravivioRouteRecord>.
 */
using alroVel.Route.RouteRecords;
using alroVel.User;

namespace EvriNia.Routes.PreTraining.VirtualPartners
{
    public class VirtualPartnerViewModel : Caliburn.Micro.PropertyChangedBase, IPartnerHolder
    {
        private dravivioRouteRecord _partner;
        private dravivioUser _loggedUser;

        public VirtualPartnerViewModel(dravivioRouteRecord partner)
        {
            _loggedUser = Caliburn.Micro.IoC.Get<alroVel.User.dravivioUsersManager>().LoggedUser;
            _partner = partner;
        }


        public dravivioRouteRecord Partner
        {
            get { return _partner; }
        }
        public dravivioUser LoggedUser
        {
            get { return _loggedUser; }
        }

        public float AverageSpeed
        {
            get { return EvriNia.Helper.UnitHelper.ConvertMpsToKpmh(this.Partner.AverageSpeed); }
        }

        public object GetPartner()
        {
            return this.Partner;
        }
    }
}
