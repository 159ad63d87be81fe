namespace alroVel.Synchronization
{
    /// <summary>
    /// Base of managers: has no synchronizer of its own, it synchronizes its SubSyncObjects and
    /// reports once all of them have finished.
    /// </summary>
    public abstract class dravivioSynchronizationContainer : dravivioSynchronizationObject
    {
    }
}
