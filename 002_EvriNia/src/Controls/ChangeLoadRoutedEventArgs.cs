using System.Windows;
using alroVel.Workout;

namespace EvriNia.Controls
{
    /// <summary>
    /// A load control asks to change the load of its type by an offset.
    /// </summary>
    public class ChangeLoadRoutedEventArgs : RoutedEventArgs
    {
        public ChangeLoadRoutedEventArgs(RoutedEvent routedEvent, dravivioWorkoutType loadType, float loadOffset)
            : base(routedEvent)
        {
            LoadType = loadType;
            LoadOffset = loadOffset;
        }

        public dravivioWorkoutType LoadType { get; private set; }

        public float LoadOffset { get; private set; }
    }
}
