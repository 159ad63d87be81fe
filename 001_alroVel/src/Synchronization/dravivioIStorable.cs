/*
 * An object that can save itself and raises onSave when it does.
 */
namespace alroVel
{
    public interface dravivioIStorable
    {
        event dravivioStorageAction onSave;

        void Save();
    }
}
