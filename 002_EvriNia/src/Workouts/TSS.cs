namespace EvriNia.Workouts
{
    /// <summary>
    /// All is zero and the default. Later members rise to TwoHundredPlus.
    /// </summary>
    public enum TSS
    {
        All = 0,
        TwentyFive,
        Fifty,
        SeventyFive,
        Hundred,
        TwoHundred,
        TwoHundredPlus
    }
}
