/*
 * Exposes a settable GoBackAction for types that support going back.
 */
namespace EvriNia.Main
{
    public interface ICanGoBack
    {
        GoBackAction GoBackAction { get; set; }
    }
}
