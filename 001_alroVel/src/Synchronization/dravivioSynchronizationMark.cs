/*
 * Attribute that tags a member as synchronized or not; the bool constructor is shorthand, with
 * true meaning Synchronize and false meaning DoNotSynchronize, as on the Id property of the
 * id-carrying synchronization object.
 */
using System;
namespace alroVel.Synchronization
{
    public class dravivioSynchronizationMark : Attribute
    {
        public enum dravivioSynchronizationMarkType
        {
            Synchronize,
            DoNotSynchronize
        }

        private dravivioSynchronizationMarkType _synchronizationType;
        public dravivioSynchronizationMarkType SynchronizationType
        {
            get { return _synchronizationType; }
        }

        public dravivioSynchronizationMark(dravivioSynchronizationMarkType type)
        {
            _synchronizationType = type;
        }

        public dravivioSynchronizationMark(bool synchronize)
        {
            _synchronizationType = synchronize ? dravivioSynchronizationMarkType.Synchronize : dravivioSynchronizationMarkType.DoNotSynchronize;
        }
    }
}
