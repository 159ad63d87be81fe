/*
 * Gives implementing types read-only access to a MainWindowConfig.
 */
namespace EvriNia.Main
{
    public interface IHasMainWindowConfig
    {
        MainWindowConfig MainWindowConfig { get; }
    }
}
