/*
 * Four training display modes. Graph is zero, so it is the default.
 */
using EvriNia.ComponentModel;

namespace EvriNia.Training
{
    public enum TrainingViewMode
    {
        Graph, Video, Mini, Map
    }
}
