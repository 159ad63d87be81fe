/*
 * Holds the filter criteria for a route search: text for location, route name and author, from-to
 * ranges for length, climb, average and maximum slope, flags for certification and video, a rating
 * and a country. Callers either fill every field through the full constructor or start from All,
 * whose private constructor sets open upper bounds.
 */
namespace EvriNia.Routes
{
    public class SearchParams
    {
        /// <summary>
        /// Returns a new instance on each get, so changes made to one result never reach the next
        /// caller of All.
        /// </summary>
        public static SearchParams All
        {
            get
            {
                return new SearchParams();
            }
        }

        #region properties

        public string Location { get; set; }

        public string RouteName { get; set; }

        public float LengthFrom { get; set; }

        public float LengthTo { get; set; }

        public float ClimbFrom { get; set; }

        public float ClimbTo { get; set; }

        public float AvgSlopeFrom { get; set; }

        public float AvgSlopeTo { get; set; }

        public float MaxSlopeFrom { get; set; }

        public float MaxSlopeTo { get; set; }

        public bool IsCertified { get; set; }

        public bool HasVideo { get; set; }

        public int Rating { get; set; }

        public VTCountryCode CountryCode { get; set; }

        public string AuthorName { get; set; }

        #endregion

        #region constructors

        /// <summary>
        /// Lower bounds, strings, flags and country keep their type defaults; length and climb have
        /// no upper limit, both slope limits stop at 20 and the rating starts at 1.
        /// </summary>
        private SearchParams()
        {
            LengthTo = float.MaxValue;
            ClimbTo = float.MaxValue;
            AvgSlopeTo = 20;
            MaxSlopeTo = 20;
            Rating = 1;
        }

        /// <summary>
        /// Assigns each argument as given, with no check that a From value stays below its To
        /// value.
        /// </summary>
        public SearchParams(string location, string routeName, float lengthFrom, float lengthTo, float climbFrom, float climbTo, float avgSlopeFrom, float avgSlopeTo, float maxSlopeFrom, float maxSlopeTo, 
            bool isCertified, bool hasVideo, int rating, VTCountryCode countryCode, string authorName)
        {
            Location = location;
            RouteName = routeName;
            LengthFrom = lengthFrom;
            LengthTo = lengthTo;
            ClimbFrom = climbFrom;
            ClimbTo = climbTo;
            AvgSlopeFrom = avgSlopeFrom;
            AvgSlopeTo = avgSlopeTo;
            MaxSlopeFrom = maxSlopeFrom;
            MaxSlopeTo = maxSlopeTo;
            IsCertified = isCertified;
            HasVideo = hasVideo;
            Rating = rating;
            CountryCode = countryCode;
            AuthorName = authorName;
        }

        #endregion
    }
}
