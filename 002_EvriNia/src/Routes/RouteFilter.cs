/*
 * Filters route overviews against the filter panel's choices and orders the routes that pass.
 * RouteFilter keeps one copy of RouteFilterParams. Filter sends each route through Matches, which
 * tests distance, average slope, maximum slope and rating, and then hands the kept routes to Sort.
 * Both steps are LINQ queries, so the work runs only when the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Route;

namespace EvriNia.Routes
{
    /// <summary>
    /// The filter panel's choices; All (0) leaves a criterion out.
    /// </summary>
    public struct RouteFilterParams
    {
        public Distance Distance;
        public AverageGrade AverageGrade;
        public MaxGrade MaxGrade;
        public int Rating;

        /// <summary>
        /// The default struct has every choice at 0 and a Rating of 0, so no band is applied, and a
        /// route passes the rating test whenever its rating is 0 or more.
        /// </summary>
        public static RouteFilterParams NoFilter => new RouteFilterParams();
    }

    /// <summary>
    /// Filters and sorts route overviews by the filter panel's choices.
    /// </summary>
    public class RouteFilter
    {
        /// <summary>
        /// Band limits are indexed by choice: choice 2 of DistanceKm keeps routes over 10 and up to
        /// 20 km. The repeated last entry makes the final "above" choice mean over 100, over 10 or
        /// over 20, whichever of the two top indexes it uses.
        /// </summary>
        private static readonly float[] DistanceKm = { 0, 10, 20, 30, 50, 75, 100, 100 };
        private static readonly float[] AverageGradeTo = { 0, 3, 5, 7, 10, 10 };
        private static readonly float[] MaxGradeTo = { 0, 5, 10, 15, 20, 20 };

        private readonly RouteFilterParams _params;

        public RouteFilter(RouteFilterParams filterParams)
        {
            _params = filterParams;
        }

        public IEnumerable<dravivioRouteOverview> Filter(IEnumerable<dravivioRouteOverview> routes, SortedBy sortedBy)
        {
            return Sort(routes.Where(Matches), sortedBy);
        }

        private bool Matches(dravivioRouteOverview route)
        {
            return InRange(route.LengthKm, DistanceKm, (int)_params.Distance, Distance.AboveHundred == _params.Distance)
                && InRange(route.AverageSlope, AverageGradeTo, (int)_params.AverageGrade, AverageGrade.AboveTen == _params.AverageGrade)
                && InRange(route.MaxSlope, MaxGradeTo, (int)_params.MaxGrade, MaxGrade.AboveTwenty == _params.MaxGrade)
                && route.Rating >= _params.Rating;
        }

        /// <summary>
        /// Choice i keeps values up to limits[i] (above the previous limit); the last choice keeps
        /// values above its limit.
        /// </summary>
        private static bool InRange(float value, float[] limits, int choice, bool above)
        {
            if (choice == 0)
                return true;
            if (above)
                return value > limits[choice];
            // A value exactly on a limit belongs to the lower band: a 20 km route passes with
            // choice 2 and fails with choice 3.
            return value > limits[choice - 1] && value <= limits[choice];
        }

        public static IEnumerable<dravivioRouteOverview> Sort(IEnumerable<dravivioRouteOverview> routes, SortedBy sortedBy)
        {
            switch (sortedBy)
            {
                case SortedBy.Distance: return routes.OrderBy(r => r.Length);
                case SortedBy.Rating: return routes.OrderByDescending(r => r.Rating);
                case SortedBy.Author: return routes.OrderBy(r => r.OwnerUserName, StringComparer.CurrentCultureIgnoreCase);
                default: return routes.OrderBy(r => r.Name, StringComparer.CurrentCultureIgnoreCase);
            }
        }
    }
}
