/*
 * Turns API JSON into route objects. CreateRouteOverviewFromApiResult reads flat overview fields
 * with defaults for missing members and maps the certification text to a number.
 * CreateRouteFromApiResult builds an overview from the same object, wraps it in a route, adds
 * record times, then parses the geometry and video point arrays. Point numbers are parsed from
 * their text form, with commas changed to dots, under the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Json;
using alroVel.Api;
using alroVel.Route.RoutePoint;
using alroVel.Route.SplitResult;
using alroVel.User;

namespace alroVel.Route
{
    public class dravivioRouteFactory
    {
        /// <summary>
        /// Each read passes a default for a missing member: 0 for numbers, null for strings and
        /// false for flags.
        /// </summary>
        public static dravivioRouteOverview CreateRouteOverviewFromApiResult(JsonObjectCollection json)
        {
            dravivioRouteOverview ret = new dravivioRouteOverview();

            ret.ID = dravivioJsonConvertor.GetInt(json, "id", 0);
            ret.Name = dravivioJsonConvertor.GetString(json, "name", null);            
            ret.CountryCode = dravivioJsonConvertor.GetString(json, "countrycode", null);
            ret.OwnerId = dravivioJsonConvertor.GetInt(json, "ownerid", 0);
            ret.OwnerUserName = dravivioJsonConvertor.GetString(json, "owner", null);
            ret.Length = dravivioJsonConvertor.GetFloat(json, "length", 0);
            ret.UpClimb = dravivioJsonConvertor.GetInt(json, "upclimb", 0);            
            ret.MaxSlope = dravivioJsonConvertor.GetFloat(json, "maxslope", 0);
            ret.AverageSlope = dravivioJsonConvertor.GetFloat(json, "avgslope", 0);
            ret.VideoURL = dravivioJsonConvertor.GetString(json, "video", null);
            ret.VideoCdnURL = dravivioJsonConvertor.GetString(json, "video_cdn", null);
            ret.VideoSize = dravivioJsonConvertor.GetLong(json, "videosize", 0);
            ret.VideoHdURL = dravivioJsonConvertor.GetString(json, "videourlhd", null);
            ret.VideoHdCdnURL = dravivioJsonConvertor.GetString(json, "videourlhd_cdn", null);
            ret.VideoHdSize = dravivioJsonConvertor.GetLong(json, "videosizehd", 0);
            ret.VideoScreenURL = dravivioJsonConvertor.GetString(json, "videoscreen", null);
            ret.ProfileURL = dravivioJsonConvertor.GetString(json, "profile", null);
            ret.PromoPictureUrl = dravivioJsonConvertor.GetString(json, "promo_picture_url", null);
            ret.IsFavourite = dravivioJsonConvertor.GetBool(json, "favourite", false);
            ret.VideoStreamRequired = dravivioJsonConvertor.GetBool(json, "videostreaming", false);
            string certification = dravivioJsonConvertor.GetString(json, "certification", null);
            // Maps the certification text to a rank from 0 for "new" up to 4 for "premium". A
            // missing or unknown value matches no case and leaves Certification as the new
            // overview has it.
            switch (certification)
            {
                case "premium":
                    ret.Certification = 4;
                    break;

                case "certified":
                    ret.Certification = 3;
                    break;

                case "verified":
                    ret.Certification = 2;
                    break;

                case "poor":
                    ret.Certification = 1;
                    break;

                case "new":
                    ret.Certification = 0;
                    break;
            }
            ret.Rating = dravivioJsonConvertor.GetInt(json, "rating", 0);            
            // When location is not a nested object, the as-cast yields null and the coordinates
            // stay as the new overview has them.
            JsonObjectCollection location = json["location"] as JsonObjectCollection;
            if (location != null)
            {
                ret.Latitude = dravivioJsonConvertor.GetFloat(location, "latitude", 0);
                ret.Longitude = dravivioJsonConvertor.GetFloat(location, "longitude", 0);
            }



            return ret;
        }

        /// <summary>
        /// Returns null when the object has no "geometry" member, even though the overview has
        /// already been built.
        /// </summary>
        public static dravivioRoute CreateRouteFromApiResult(JsonObjectCollection data)
        {
            // The route constructor takes the route's Id from this overview's ID.
            dravivioRoute ret = new dravivioRoute(CreateRouteOverviewFromApiResult(data));

            // Record times arrive as whole milliseconds. For example, 125000 becomes 2 minutes 5
            // seconds, and a missing value becomes TimeSpan.Zero, which the route reads as no
            // record.
            int overallRecordTimeMS = dravivioJsonConvertor.GetInt(data, "record", 0);
            int userRecordTimeMS = dravivioJsonConvertor.GetInt(data, "userrecord", 0);
            ret.UserRecordTime = TimeSpan.FromMilliseconds(userRecordTimeMS);
            ret.OverallRecordTime = TimeSpan.FromMilliseconds(overallRecordTimeMS);
            
            // Indexes members by name for lookup; ToDictionary throws ArgumentException if two
            // members share a name.
            Dictionary<string, JsonObject> dict = data.ToDictionary(obj => obj.Name);

            // Geometries
            if (!dict.ContainsKey("geometry"))
            {
                return null;
            }

            // The geometry member must be an array of objects; otherwise the casts throw
            // InvalidCastException.
            foreach (JsonObjectCollection geometry in (JsonArrayCollection)dict["geometry"])
            {
                Dictionary<string, JsonObject> gDict = geometry.ToDictionary(obj => obj.Name);

                dravivioRouteGeometryPoint g = new dravivioRouteGeometryPoint();
                // A member that is absent or null leaves the point's field at its default. The
                // value is turned into text first, so the parse works whether it arrived as a
                // number or a string. Under a comma-decimal culture 48.15 prints as "48,15", and
                // the replace gives back "48.15" for the invariant parse.
                if (gDict.ContainsKey("latitude") && gDict["latitude"].GetValue() != null)
                {
                    g.Latitude = Double.Parse(gDict["latitude"].GetValue().ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                }

                if (gDict.ContainsKey("longitude") && gDict["longitude"].GetValue() != null)
                {
                    g.Longitude = Double.Parse(gDict["longitude"].GetValue().ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                }
                
                if (gDict.ContainsKey("altitude") && gDict["altitude"].GetValue() != null)
                {
                    g.Altitude = Double.Parse(gDict["altitude"].GetValue().ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                }
                
                if (gDict.ContainsKey("distance") && gDict["distance"].GetValue() != null)
                {
                    g.Distance = Double.Parse(gDict["distance"].GetValue().ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                }

                if (gDict.ContainsKey("key") && gDict["key"].GetValue() != null)
                {
                    // Flags are cast straight to bool, so a value that is not a boolean throws
                    // InvalidCastException.
                    g.KeyPoint = (bool)gDict["key"].GetValue();
                }
                if (gDict.ContainsKey("altlock") && gDict["altlock"].GetValue() != null)
                {
                    g.AltitudeLocked = (bool)gDict["altlock"].GetValue();
                }
                if (gDict.ContainsKey("distlock") && gDict["distlock"].GetValue() != null)
                {
                    g.DistanceLocked = (bool)gDict["distlock"].GetValue();
                }

                // Points are added in array order, which becomes the route's geometry order.
                ret.GeometryPoints.Add(g);

            }

            // Videopoints
            if (dict.ContainsKey("videopoints"))
            {
                foreach (JsonObjectCollection vpoint in (JsonArrayCollection)dict["videopoints"])
                {
                    Dictionary<string, JsonObject> vDict = vpoint.ToDictionary(obj => obj.Name);


                    // Parsed like geometry points, plus videotime with the same comma-to-dot
                    // handling.
                    dravivioRouteVideoPoint v = new dravivioRouteVideoPoint();
                    if (vDict.ContainsKey("latitude") && vDict["latitude"].GetValue() != null)
                    {
                        v.Latitude = Double.Parse(vDict["latitude"].GetValue().ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                    }

                    if (vDict.ContainsKey("longitude") && vDict["longitude"].GetValue() != null)
                    {
                        v.Longitude = Double.Parse(vDict["longitude"].GetValue().ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                    }
                    
                    if (vDict.ContainsKey("altitude") && vDict["altitude"].GetValue() != null)
                    {
                        v.Altitude = Double.Parse(vDict["altitude"].GetValue().ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                    }
                    
                    if (vDict.ContainsKey("distance") && vDict["distance"].GetValue() != null)
                    {
                        v.Distance = Double.Parse(vDict["distance"].GetValue().ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                    }
                    
                    if (vDict.ContainsKey("videotime") && vDict["videotime"].GetValue() != null)
                    {
                        v.VideoTime = Double.Parse(vDict["videotime"].GetValue().ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                    }

                    
                    ret.VideoPoints.Add(v);

                }
            }

            

            return ret;
        }
    }
}
