/*
 * A partner that exposes its user and its ScreenInfo, both read-only.
 */
using alroVel.User;
using EvriNia.Helper;

namespace EvriNia.Routes.PreTraining.RealPartners
{
    public interface IRealPartner
    {
        dravivioUser User { get; }
        ScreenInfo Screen { get; }
    }
}
