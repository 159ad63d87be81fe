namespace alroVel
{
    /// <summary>Storage of an object that is kept in memory only.</summary>
    public class dravivioSimpleNoStorageManager<T> : dravivioSimpleStorageManager<T>
    {
        public void LoadFromStorage()
        {
        }

        public void SaveToStorage()
        {
        }
    }
}
