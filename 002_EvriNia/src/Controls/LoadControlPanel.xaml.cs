/*
 * A WPF panel holds a LoadControlData in a dependency property and turns its two click handlers
 * into a bubbling ChangeLoad routed event. Each click reads the current data, asks it for a load
 * offset, and raises the event with the data's load type and that offset, negated for a decrease.
 * Nothing is raised while no data is set.
 */
namespace EvriNia.Controls
{
    using System.Windows;

    public partial class LoadControlPanel
    {
        /// <summary>
        /// Registered without metadata, so the default is null, which both click handlers check
        /// for.
        /// </summary>
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register(nameof(Data), typeof(LoadControlData), typeof(LoadControlPanel));

        /// <summary>
        /// Bubbling lets an ancestor element handle load changes without subscribing to this panel
        /// directly.
        /// </summary>
        public static readonly RoutedEvent ChangeLoadEvent =
            EventManager.RegisterRoutedEvent(
                "ChangeLoad",
                RoutingStrategy.Bubble,
                typeof(ChangeLoadRoutedEventHandler),
                typeof(LoadControlPanel));

        public LoadControlData Data
        {
            get
            {
                return (LoadControlData)this.GetValue(DataProperty);
            }

            set
            {
                this.SetValue(DataProperty, value);
            }
        }

        public LoadControlPanel()
        {
            this.InitializeComponent();
        }

        public event ChangeLoadRoutedEventHandler ChangeLoad
        {
            add
            {
                this.AddHandler(ChangeLoadEvent, value);
            }

            remove
            {
                this.RemoveHandler(ChangeLoadEvent, value);
            }
        }

        private void DecreaseLoad_Click(object sender, RoutedEventArgs e)
        {
            var data = this.Data;
            if (data == null) return;

            var loadOffset = data.GetLoadOffset();
            // Decrease uses the same offset as increase, only negated; an offset of 2.5 is sent as
            // -2.5.
            this.OnChangeLoad(data.LoadType, -loadOffset);
        }

        private void IncreaseLoad_Click(object sender, RoutedEventArgs e)
        {
            var data = this.Data;
            if (data == null) return;

            var loadOffset = data.GetLoadOffset();
            this.OnChangeLoad(data.LoadType, loadOffset);
        }

        /// <summary>
        /// Derived panels can override this to change or suppress the raised event.
        /// </summary>
        protected virtual void OnChangeLoad(alroVel.Workout.dravivioWorkoutType loadType, float loadOffset)
        {
            this.RaiseEvent(new ChangeLoadRoutedEventArgs(ChangeLoadEvent, loadType, loadOffset));
        }
    }
}
