/*
 * Handler type for onSave; it receives the object that was saved.
 */
namespace alroVel
{
    public delegate void dravivioStorageAction(dravivioIStorable storageObject);
}
