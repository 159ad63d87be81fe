/*
 * Translates between the server's description of a linked service and the local connection
 * objects. CreateConnectionFromApiResult reads one JSON object from the list response. The two
 * name mappings turn service names into enum values and back, and the API operations use
 * GetConnectionServiceName for their "service" parameter.
 */
using System.Linq;
using System.Net.Json;

namespace alroVel.User.Social
{
    /// <summary>
    /// tovarna na connections...
    /// </summary>
    public class dravivioUserSocialConnectionFactory
    {
        /// <summary>
        /// Returns null for a null input or for an object without a non-null "name". Otherwise
        /// Connected starts from "connected", or false when that is absent or null, and a "state"
        /// of "broken" forces it to false. For example, {name:"Strava", connected:true,
        /// state:"broken"} yields a Strava entry that is not connected.
        /// </summary>
        public static dravivioUserSocialConnection CreateConnectionFromApiResult(JsonObjectCollection socialData)
        {
            if (socialData == null)
                return null;

            dravivioUserSocialConnection conn = new dravivioUserSocialConnection();

            // Members are keyed by their names, so an object with two members of the same name
            // makes ToDictionary throw.
            var results = socialData.ToDictionary(obj => obj.Name); //spravne nazvy

            if (results.ContainsKey("name") && results["name"].GetValue() != null)
            {
                string providerName = results["name"].GetValue().ToString();
                conn.ConnectionType = GetTypeFromServiceName(providerName);
            }
            else
            {
                return null;
            }

            if (results.ContainsKey("connected") && results["connected"].GetValue() != null)
            {
                // The cast assumes the value is a boolean; a value of any other type throws.
                conn.Connected = (bool)results["connected"].GetValue();
            }
            else
            {
                conn.Connected = false;
            }

            if (results.ContainsKey("state") && results["state"].GetValue() != null)
            {
                if (results["state"].GetValue().ToString() == "broken")
                {
                    conn.Connected = false;
                }
            }

            return conn;
        }

        //vrati typ z nazvu
        public static dravivioUserSocialConnectionType GetTypeFromServiceName(string name)
        {
            // Matching is exact and case-sensitive. "MapMyFitness" is the one name that differs
            // from its enum member: it maps to MapMyRide.
            switch (name)
            {
                case "Facebook":
                    return dravivioUserSocialConnectionType.Facebook;
                case "Twitter":
                    return dravivioUserSocialConnectionType.Twitter;
                case "RunKeeper":
                    return dravivioUserSocialConnectionType.RunKeeper;
                case "MapMyFitness":
                    return dravivioUserSocialConnectionType.MapMyRide;
                case "Strava":
                    return dravivioUserSocialConnectionType.Strava;
                case "Email":
                    return dravivioUserSocialConnectionType.Email;
                case "TrainingPeaks":
                    return dravivioUserSocialConnectionType.TrainingPeaks;
                case "RideWithGPS":
                    return dravivioUserSocialConnectionType.RideWithGPS;
                case "Selfloops":
                    return dravivioUserSocialConnectionType.Selfloops;
                default:
                    return dravivioUserSocialConnectionType.Facebook;
            }
        }

        /// <summary>
        /// Vrati nazev sluzby
        /// </summary>
        /// <param name="socialType"></param>
        /// <returns></returns>
        public static string GetConnectionServiceName(dravivioUserSocialConnectionType socialType)
        {
            // Inverse of GetTypeFromServiceName for the nine listed types. Any other enum value
            // yields null, which then goes out as the "service" parameter.
            switch (socialType)
            {
                case dravivioUserSocialConnectionType.Facebook:
                    return "Facebook";
                case dravivioUserSocialConnectionType.Twitter:
                    return "Twitter";
                case dravivioUserSocialConnectionType.RunKeeper:
                    return "RunKeeper";
                case dravivioUserSocialConnectionType.MapMyRide:
                    return "MapMyFitness";
                case dravivioUserSocialConnectionType.Strava:
                    return "Strava";
                case dravivioUserSocialConnectionType.Email:
                    return "Email";
                case dravivioUserSocialConnectionType.TrainingPeaks:
                    return "TrainingPeaks";
                case dravivioUserSocialConnectionType.RideWithGPS:
                    return "RideWithGPS";
                case dravivioUserSocialConnectionType.Selfloops:
                    return "Selfloops";
                default:                    
                    return null;
            }
        }
    }
}
