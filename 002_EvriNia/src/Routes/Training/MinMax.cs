namespace EvriNia.Routes.Training
{
    /// <summary>
    /// A range from Min to Max (a value, so a copy is changed on its own).
    /// </summary>
    public struct MinMax<T>
    {
        public MinMax(T min, T max)
        {
            Min = min;
            Max = max;
        }

        public T Min { get; set; }

        public T Max { get; set; }
    }
}
