// Stand-in of the remote API (not the product's server): the trainer catalogue (utility/trainers).
namespace CloudServer
{
    public partial class CloudServer
    {
        /// <summary>
        /// Every trainer type with its class, brand, resistance level, speed-to-power curve
        /// (coefficients in km/h, lowest order first) and driver parameters; seeded from
        /// data/trainers.json.
        /// </summary>
        private void AreaTrainers()
        {
            Route("GET", "/utility/trainers", r => State.Table("trainers"), false);
        }
    }
}
