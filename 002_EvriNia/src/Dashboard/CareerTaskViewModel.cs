using alroVel.User;
using Caliburn.Micro;
using UnitSystem = alroVel.User.dravivioUser.dravivioUserUnitSystem;

namespace EvriNia.Dashboard
{
    /// <summary>
    /// One career task on the dashboard: its text and how far the user has got. Climbed
    /// altitude is counted in metres, shown in feet for the English unit system.
    /// </summary>
    public class CareerTaskViewModel
    {
        private const double FEET_PER_METRE = 3.28084;

        private readonly dravivioUserCareerTask _task;
        private readonly UnitSystem _unitSystem;
        private readonly IEventAggregator _messenger;

        public CareerTaskViewModel(dravivioUserCareerTask task, UnitSystem unitSystem, IEventAggregator messenger)
        {
            _task = task;
            _unitSystem = unitSystem;
            _messenger = messenger;
        }

        public string Description => _task.Description;

        /// <summary>Progress from 0 to 100.</summary>
        public double Percent => _task.Value <= 0 ? 0 : System.Math.Min(100, 100.0 * _task.UserValue / _task.Value);

        public string ProgressText => Convert(_task.UserValue) + " / " + Convert(_task.Value);

        private string Convert(int value)
        {
            if (_task.Type == dravivioUserCareerTaskType.Ascended && _unitSystem == UnitSystem.English)
                return ((int)(value * FEET_PER_METRE)).ToString() + " ft";
            return _task.Type == dravivioUserCareerTaskType.Ascended ? value + " m" : value.ToString();
        }
    }
}
