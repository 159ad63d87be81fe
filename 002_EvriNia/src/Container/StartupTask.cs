/*
 * Contract for a unit of work that runs through its single Start method.
 */
namespace EvriNia.Container
{
    public interface StartupTask
    {
        void Start();
    }
}
