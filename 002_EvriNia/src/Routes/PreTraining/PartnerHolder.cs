/*
 * Wraps any partner object as an IPartnerHolder and returns it unchanged from GetPartner.
 */
using alroVel.User;
using EvriNia.Routes.PreTraining.RealPartners;
using EvriNia.Helper;

namespace EvriNia.Routes.PreTraining
{
  public class PartnerHolder : IPartnerHolder
  {
    private object _partner;

    public PartnerHolder(object partner)
    {
      _partner = partner;

    }

    public object GetPartner()
    {
      return _partner;
    }
  } 
}
