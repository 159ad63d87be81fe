namespace alroVel
{
    /// <summary>Loads and saves one object held by the implementation.</summary>
    public interface dravivioSimpleStorageManager<T>
    {
        void LoadFromStorage();

        void SaveToStorage();
    }
}
