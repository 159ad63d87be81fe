/*
 * Gives implementing types read-only access to a ScrollBarConfig.
 */
namespace EvriNia.Main
{
    public interface IHasScrollBarConfig
    {
        ScrollBarConfig ScrollBarConfig { get; }
    }
}
