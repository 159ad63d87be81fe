using System;

namespace alroVel
{
    /// <summary>
    /// Object that reports its saves through the weak onSave event; a storage manager listens and
    /// writes it.
    /// </summary>
    public abstract class dravivioStorableObject : dravivioPropertyChangeNotificator, dravivioIStorable
    {
        private dravivioWeakEvent<dravivioStorageAction> _onSave = new dravivioWeakEvent<dravivioStorageAction>();

        public event dravivioStorageAction onSave
        {
            add { _onSave += value; }
            remove { _onSave -= value; }
        }

        public virtual void Save()
        {
            CallEvent(_onSave, this);
        }

        public virtual dravivioEditFingerPrint CreateEditFingerPrint()
        {
            return new dravivioEditFingerPrint(this);
        }

        public bool ShouldBeSaved(dravivioEditFingerPrint prevStateFingerprint)
        {
            return !CreateEditFingerPrint().Equals(prevStateFingerprint);
        }
    }
}
