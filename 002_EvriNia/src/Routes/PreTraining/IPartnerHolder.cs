/*
 * Returns a partner as an untyped object, so callers must do the casting.
 */
using System.Windows;

namespace EvriNia.Routes.PreTraining
{
    public interface IPartnerHolder
    {
        object GetPartner();
    }
}
