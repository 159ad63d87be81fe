/*
 * Results equals 3, which is the same bits as Statistics and Graph combined.
 */
namespace EvriNia.Routes.Training
{
    public enum DetailType
    {
        None = 0,
        Statistics = 1 << 0,
        Graph = 1 << 1,
        Results = 3
    }
}
