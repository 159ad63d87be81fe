/*
 * Handler type for the end of a synchronization; it receives the object and whether it succeeded.
 */
namespace alroVel.Synchronization
{
    public delegate void dravivioSynchronizableFinishAction(dravivioISynchronizable syncObject, bool success);
}
