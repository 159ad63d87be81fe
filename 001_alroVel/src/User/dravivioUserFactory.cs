/*
 * Builds user, subscription, career-level and zone-settings objects from parsed API JSON, and
 * turns zone settings back into a compact JSON string. CreateUserFromApiResult reads each profile
 * field from a name-keyed dictionary or through the dravivioJsonConvertor helpers. A missing or
 * null key falls back to a fixed default. The nested subscription and career objects go to
 * ParseSubscription and ParseCarrer. CreateZonesSettingsFromApiResult reads zone colours as hex
 * RGB, and GetZonesSettingsApiString writes them back as six hex digits. All methods are static;
 * the only shared state they touch is the library-wide JsonUtility indentation flag.
 */
using System;
using System.Globalization;
using System.Net.Json;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using alroVel.User.Subscription;
using alroVel.Api;

namespace alroVel.User
{
    public class dravivioUserFactory
    {
        /// <summary>
        /// Returns null when the profile JSON is null or has no usable "userid"; otherwise it
        /// always returns a user. Every field falls back to a fixed default, so callers get a fully
        /// populated object even from a sparse response.
        /// </summary>
        public static dravivioUser CreateUserFromApiResult(JsonObjectCollection accessTokensJson, JsonObjectCollection json)
        {
            if (json == null)
                return null;

            dravivioUser result = new dravivioUser();

            // Keys the members by name for the ContainsKey checks below; two members with the same
            // name make ToDictionary throw ArgumentException, which leaves this method.
            Dictionary<String, JsonObject> dict = json.ToDictionary((obj) => obj.Name);

            // The id is the only required field: without it the whole user is discarded rather
            // than built with a placeholder id.
            if (dict.ContainsKey("userid") && dict["userid"].GetValue() != null)
                result.Id = int.Parse(dict["userid"].GetValue().ToString().Replace(",", "."), CultureInfo.InvariantCulture);
            else
                return null;

            // A missing "lastupdate" gives timestamp 0.
            result.UpdateTimestamp = dravivioJsonConvertor.GetLong(json, "lastupdate", 0);

            if (dict.ContainsKey("username") && dict["username"].GetValue() != null)
                result.UserName = dict["username"].GetValue().ToString();
            else
                result.UserName = "";

            if (dict.ContainsKey("countryid") && dict["countryid"].GetValue() != null)
                result.CountryCode = dict["countryid"].GetValue().ToString();
            else
                result.CountryCode = "us";
            
            // The comparison is exact and case-sensitive, so any present value other than "male"
            // (including "Male") yields Female; only an absent value yields Male.
            if (dict.ContainsKey("sex") && dict["sex"].GetValue() != null)
                result.Gender = (dict["sex"].GetValue().ToString() == "male" ? dravivioUser.dravivioUserGender.Male : dravivioUser.dravivioUserGender.Female);
            else
                result.Gender = dravivioUser.dravivioUserGender.Male;

            result.FirstName = dravivioJsonConvertor.GetString(json, "firstname", null);
            result.LastName = dravivioJsonConvertor.GetString(json, "lastname", null);
            
            // The value must match yyyy-MM-dd exactly, otherwise ParseExact throws FormatException
            // and no user is returned; an absent birthdate becomes 1 January 1980.
            if (dict.ContainsKey("birthdate") && dict["birthdate"].GetValue() != null)
                result.BirthDate = DateTime.ParseExact(dict["birthdate"].GetValue().ToString(), "yyyy-MM-dd", new CultureInfo("en-US"));
            else
                result.BirthDate = DateTime.ParseExact("1980-01-01", "yyyy-MM-dd", new CultureInfo("en-US"));

            if (dict.ContainsKey("lang") && dict["lang"].GetValue() != null)
                result.LanguageCode = dict["lang"].GetValue().ToString();
            else
                result.LanguageCode = "en";

            // Only the exact text "metric" selects Metric; every other value and an absent key
            // both give English.
            if (dict.ContainsKey("units") && dict["units"].GetValue() != null)
                result.UnitSystem = (dict["units"].GetValue().ToString() == "metric" ? dravivioUser.dravivioUserUnitSystem.Metric : dravivioUser.dravivioUserUnitSystem.English);
            else
                result.UnitSystem = dravivioUser.dravivioUserUnitSystem.English;

            if (dict.ContainsKey("sportid") && dict["sportid"].GetValue() != null)
                result.PreferedSportID = int.Parse(dict["sportid"].GetValue().ToString().Replace(",", "."), CultureInfo.InvariantCulture);
            else
                result.PreferedSportID = dravivioUser.DEFAULT_SPORTID;

            if (dict.ContainsKey("email") && dict["email"].GetValue() != null)
                result.Email = dict["email"].GetValue().ToString();
            else
                result.Email = "";

            result.Height = dravivioJsonConvertor.GetInt(json, "height", dravivioUser.DEFAULT_HEIGHT);

            result.Weight = dravivioJsonConvertor.GetFloat(json, "weight", dravivioUser.DEFAULT_WEIGHT);

            result.FTP = dravivioJsonConvertor.GetInt(json, "ftp", dravivioUser.DEFAULT_FTP);

            // Commas are turned into dots before parsing with the invariant culture, so a decimal
            // comma is accepted: "55,3" becomes "55.3" and parses to 55.3f.
            if (dict.ContainsKey("vo2max") && dict["vo2max"].GetValue() != null)
                result.VO2Max = float.Parse(dict["vo2max"].GetValue().ToString().Replace(",", "."), CultureInfo.InvariantCulture);
            else
                result.VO2Max = dravivioUser.DEFAULT_VO2MAX;

            if (dict.ContainsKey("resthr") && dict["resthr"].GetValue() != null)
                result.RestHR = float.Parse(dict["resthr"].GetValue().ToString().Replace(",", "."), CultureInfo.InvariantCulture);
            else
                result.RestHR = dravivioUser.DEFAULT_REST_HEARTRATE;

            if (dict.ContainsKey("maxhr") && dict["maxhr"].GetValue() != null)
                result.MaxHR = float.Parse(dict["maxhr"].GetValue().ToString().Replace(",", "."), CultureInfo.InvariantCulture);
            else
                result.MaxHR = dravivioUser.DEFAULT_MAX_HEARTRATE;

            // An absent key means public, but any present value other than exactly "public" means
            // private.
            if (dict.ContainsKey("access") && dict["access"].GetValue() != null)
                result.AccountAccess = (dict["access"].GetValue().ToString() == "public" ? dravivioUser.dravivioUserAccountAccess.PublicAccess : dravivioUser.dravivioUserAccountAccess.PrivateAccess);
            else
                result.AccountAccess = dravivioUser.dravivioUserAccountAccess.PublicAccess;

            result.AvatarURL = dravivioJsonConvertor.GetString(json, "avatar", null);

            // ParseSubscription never returns null, so Subscription is always set, even when the
            // response has no subscription object.
            result.Subscription = ParseSubscription(json["subscription"] as JsonObjectCollection);

            // Without a token object, OAuthTokenKey and OAuthTokenSecret keep whatever
            // dravivioUser sets by default; with one, each missing key becomes an empty string.
            if (accessTokensJson != null)
            {
                dict = accessTokensJson.ToDictionary((obj) => obj.Name);
                result.OAuthTokenKey = dravivioJsonConvertor.GetString(accessTokensJson, "key", "");
                result.OAuthTokenSecret = dravivioJsonConvertor.GetString(accessTokensJson, "secret", "");
            }
        
            // ParseCarrer returns an empty level for a null input, so both career levels are
            // always non-null.
            result.CareerLevelCurrent = dravivioUserFactory.ParseCarrer(json["careerlevel"] as JsonObjectCollection);
            result.CareerLevelNext = dravivioUserFactory.ParseCarrer(json["careerlevel_next"] as JsonObjectCollection);

            return result;
        }

        /// <summary>
        /// Always returns a subscription object; a null input yields one with only its constructor
        /// defaults.
        /// </summary>
        public static dravivioUserSubscription ParseSubscription(JsonObjectCollection json)
        {
            dravivioUserSubscription subscr = new dravivioUserSubscription();
            if (json == null)
                return subscr;
            string str = dravivioJsonConvertor.GetString(json, "type", null);
            // A null or unknown "type" falls to Free; "STANDARD" and "STANDARD_DESKTOP" both map
            // to Standard, and matching is case-sensitive.
            switch (str)
            {
                case "STANDARD":
                case "STANDARD_DESKTOP":
                    subscr.Type = dravivioUserSubscriptionType.Standard;
                    break;
                case "PREMIUM":
                    subscr.Type = dravivioUserSubscriptionType.Premium;
                    break;
                default:
                    subscr.Type = dravivioUserSubscriptionType.Free;
                    break;
            }
            subscr.Days = dravivioJsonConvertor.GetInt(json, "days", 0);
            subscr.DeviceAllowed = dravivioJsonConvertor.GetBool(json, "device_allowed", false);
            subscr.LicenceNumber = dravivioJsonConvertor.GetString(json, "serialnumber", null);
            return subscr;
        }
        /// <summary>
        /// Like ParseSubscription, returns an empty level instead of null so callers never need a
        /// null check; missing numbers become 0 and missing strings null.
        /// </summary>
        public static dravivioUserCareerLevel ParseCarrer(JsonObjectCollection json)
        {
            dravivioUserCareerLevel carr = new dravivioUserCareerLevel();
            if (json == null)
                return carr;

            carr.Order = dravivioJsonConvertor.GetInt(json, "order", 0);
            carr.Name = dravivioJsonConvertor.GetString(json, "name", null);
            carr.LogoVerticalUrl = dravivioJsonConvertor.GetString(json, "logo_vertical", null);
            carr.LogoHorizontalUrl = dravivioJsonConvertor.GetString(json, "logo_horizontal", null);
            carr.Performance = dravivioJsonConvertor.GetInt(json, "performance", 0);
            carr.LevelCount = dravivioJsonConvertor.GetInt(json, "levelscount", 0);
            carr.Color = dravivioJsonConvertor.GetString(json, "color", null);
            return carr;
        }

        public static string GetCareerName(JsonObjectCollection json)
        {
            if (json == null)
                return null;

            return dravivioJsonConvertor.GetString(json, "name", null);
        }

        /// <summary>
        /// The "as" cast turns any JsonObject that is not an object collection into null, so such
        /// input gives a null name.
        /// </summary>
        public static string GetCareerName(JsonObject json)
        {
            return dravivioUserFactory.GetCareerName(json as JsonObjectCollection);
        }

        /// <summary>
        /// Returns null only for a null array. Entries without "thresholdvalue" or "id" are
        /// skipped, so the result can hold fewer zones than the array, or none.
        /// </summary>
        public static dravivioUserZonesSettings CreateZonesSettingsFromApiResult(JsonArrayCollection zonesData, dravivioUserZonesSettings.dravivioUserZonesSettingsType type)
        {
            if (zonesData == null)
                return null;
            dravivioUserZonesSettings result = new dravivioUserZonesSettings();

            result.Type = type;

            foreach (JsonObjectCollection data in zonesData)
            {
                Dictionary<String, JsonObject> dict = data.ToDictionary((obj) => obj.Name);
                dravivioUserZone current = new dravivioUserZone();

                // The threshold is parsed before the id, and a missing value at either step skips
                // the entry before it reaches the Zones list.
                if (dict.ContainsKey("thresholdvalue") && dict["thresholdvalue"].GetValue() != null)
                    current.ThresholdValue = int.Parse(dict["thresholdvalue"].GetValue().ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                else
                    continue;
                if (dict.ContainsKey("id") && dict["id"].GetValue() != null)
                    current.Id = int.Parse(dict["id"].GetValue().ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                else
                    continue;
                // When "color" is absent, ColorValue keeps the default set by dravivioUserZone.
                if (dict.ContainsKey("color") && dict["color"].GetValue() != null)
                {
                    try
                    {
                        // The text is parsed as hex, and Color.FromArgb(int) reads its top byte as
                        // alpha; the outer FromArgb(255, …) forces full opacity. Example: "FF8000"
                        // parses to 0x00FF8000 and is stored as 0xFFFF8000.
                        current.ColorValue = Color.FromArgb(255, Color.FromArgb(Int32.Parse(dict["color"].GetValue().ToString(), System.Globalization.NumberStyles.HexNumber))).ToArgb();
                    }
                    catch
                    {
                        // Any parse failure (bad hex digits or a value too large for Int32) stores
                        // opaque white instead of failing the whole settings object.
                        current.ColorValue = Color.White.ToArgb();
                    }
                }

                result.Zones.Add(current);
            }

            return result;
        }

        /// <summary>
        /// Each zone is written as id, threshold and colour; the colour keeps only the RGB bytes,
        /// so 0xFFFF8000 becomes "FF8000", the form CreateZonesSettingsFromApiResult reads back.
        /// </summary>
        public static string GetZonesSettingsApiString(dravivioUserZonesSettings sett)
        {
            // The indentation flag belongs to the JSON library as a whole, so it is switched off
            // only around this one serialisation to get single-line output.
            JsonUtility.GenerateIndentedJsonText = false;
            JsonArrayCollection collection = new JsonArrayCollection();

            foreach (dravivioUserZone zone in sett.Zones)
            {
                JsonObjectCollection zoneCol = new JsonObjectCollection();
                zoneCol.Add(new JsonNumericValue("id", zone.Id));
                zoneCol.Add(new JsonNumericValue("thresholdvalue", zone.ThresholdValue));
                zoneCol.Add(new JsonStringValue("color", String.Format("{0:X2}{1:X2}{2:X2}", (zone.ColorValue & 0x00FF0000) >> 16, (zone.ColorValue & 0x0000FF00) >> 8, (zone.ColorValue & 0x000000FF))));
                collection.Add(zoneCol);
            }

            string result = collection.ToString();

            // The flag is set to true afterwards regardless of its value on entry.
            JsonUtility.GenerateIndentedJsonText = true;

            return result;
        }

        /// <summary>
        /// The five heart-rate zones are built from the pairs 1/101 through 5/105, all white;
        /// CreateDefaultPowerZones produces the same list and differs only in Type.
        /// </summary>
        public static dravivioUserZonesSettings CreateDefaultHeartRateZones()
        {
            dravivioUserZonesSettings zones = new dravivioUserZonesSettings();

            zones.Type = dravivioUserZonesSettings.dravivioUserZonesSettingsType.HeartRate;
            zones.Zones.Add(new dravivioUserZone(1, Color.White, 101));
            zones.Zones.Add(new dravivioUserZone(2, Color.White, 102));
            zones.Zones.Add(new dravivioUserZone(3, Color.White, 103));
            zones.Zones.Add(new dravivioUserZone(4, Color.White, 104));
            zones.Zones.Add(new dravivioUserZone(5, Color.White, 105));

            return zones;
        }

        public static dravivioUserZonesSettings CreateDefaultPowerZones()
        {
            dravivioUserZonesSettings zones = new dravivioUserZonesSettings();

            zones.Type = dravivioUserZonesSettings.dravivioUserZonesSettingsType.Power;
            zones.Zones.Add(new dravivioUserZone(1, Color.White, 101));
            zones.Zones.Add(new dravivioUserZone(2, Color.White, 102));
            zones.Zones.Add(new dravivioUserZone(3, Color.White, 103));
            zones.Zones.Add(new dravivioUserZone(4, Color.White, 104));
            zones.Zones.Add(new dravivioUserZone(5, Color.White, 105));

            return zones;
        }
    }
}
