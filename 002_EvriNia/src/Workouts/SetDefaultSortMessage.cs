namespace EvriNia.Workouts
{
    /// <summary>
    /// A workout list tells the filter bar its default sort.
    /// </summary>
    public class SetDefaultSortMessage
    {
        public SetDefaultSortMessage(SortedBy sortedBy)
        {
            SortedBy = sortedBy;
        }

        public SortedBy SortedBy { get; private set; }
    }
}
