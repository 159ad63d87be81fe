/*
 * Carries the search filters for a route find. The find operation sends only the fields that
 * differ from their defaults.
 */
namespace alroVel.Route
{
    public class dravivioRouteFindRequest
    {
        public int CategoryId { get; set; }
        public float MaxSlopeTo { get; set; }
        public float MaxSlopeFrom { get; set; }
        public float AvgSlopeTo { get; set; }
        public float AvgSlopeFrom { get; set; }
        public string Name { get; set; }
        public string Owner { get; set; }
        public string CountryCode { get; set; }
        public bool HasVideo { get; set; }
        public bool IsCertified { get; set; }
        public float LengthFrom { get; set; }
        public float LengthTo { get; set; }
        public float ClimbFrom { get; set; }
        public float ClimbTo { get; set; }
        /// <summary>
        /// The find operation sends the four corners only when all of them are non-zero.
        /// </summary>
        public double NorthEastLatitude { get; set; }
        public double NorthEastLongitude { get; set; }
        public double SouthWestLatitude { get; set; }
        public double SouthWestLongitude { get; set; }
        /// <summary>
        /// Starts at 1 so that a fresh request sends no rating filter; the find operation adds
        /// rating only above 1.
        /// </summary>
        public int Rating { get; set; } = 1;
    }
}
