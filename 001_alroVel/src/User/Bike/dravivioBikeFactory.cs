using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Json;
using alroVel.Api;
using alroVel.User;

namespace alroVel.User.Bike
{
	/// <summary>
	/// Created factory bikes from Core REST call
	/// </summary>
	public class dravivioBikeFactory
	{

		/// <summary>
		/// Creates the bike from API result.
		/// </summary>
		/// <param name="json">The json.</param>
		/// <returns>Newly constructed bike</returns>
		public static dravivioBike CreateBikeFromApiResult( JsonObjectCollection json)
		{
            // A null input yields null rather than an empty bike, so callers must check the
            // result.
            if(json == null) return null;

			dravivioBike rtnVal = new dravivioBike();
			// Keyed by member name, so a duplicate name in the server JSON makes ToDictionary
			// throw.
			Dictionary<string, JsonObject> dict = json.ToDictionary(obj => obj.Name);
			// a bikeid ID is mandatory
			if (dict.ContainsKey("bikeid") == true && dict["bikeid"].GetValue() != null)
				rtnVal.Id =  int.Parse(dict["bikeid"].GetValue().ToString().Replace(",","."), System.Globalization.CultureInfo.InvariantCulture);
			else
				return null;

			// lastupdate
			rtnVal.UpdateTimestamp = dravivioJsonConvertor.GetLong(json, "lastupdate", 0);

			// name
			if (dict.ContainsKey("name") == true && dict["name"].GetValue() != null)
				rtnVal.Name = dict["name"].GetValue().ToString();
			else
				rtnVal.Name = "";

			// weight
			if (dict.ContainsKey("weight") == true && dict["weight"].GetValue() != null)
				rtnVal.Weight = float.Parse(dict["weight"].GetValue().ToString().Replace(",", "."),  System.Globalization.CultureInfo.InvariantCulture);
			else
				rtnVal.Weight = dravivioBike.DEFAULT_WEIGHT;

			// perimeter
			if (dict.ContainsKey("perimeter") == true && dict["perimeter"].GetValue() != null)
				rtnVal.Perimeter = float.Parse(dict["perimeter"].GetValue().ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
			else
				rtnVal.Perimeter = dravivioBike.DEFAULT_PERIMETER;

			// avatar
			if (dict.ContainsKey("avatar") == true && dict["avatar"].GetValue() != null)
				rtnVal.AvatarURL = dict["avatar"].GetValue().ToString();
			else
				rtnVal.AvatarURL = "";
			
			// is default
			if (dict.ContainsKey("isdefault") == true && dict["isdefault"].GetValue() != null)
				rtnVal.Default = (bool)dict["isdefault"].GetValue();
			else
				rtnVal.Default = false;

			// is selected
			rtnVal.Selected = false;
			
			// gears
            if (dict.ContainsKey("gears"))
            {
                // From here on dict is reused for each gear object; no bike-level field may be
                // read after this loop starts.
                foreach (JsonObjectCollection gear in (JsonArrayCollection)dict["gears"])
                {
                    dict = gear.ToDictionary(obj => obj.Name);
                    if (dict.ContainsKey("front") == true && dict["front"].GetValue() != null && dict.ContainsKey("rear") == true && dict["rear"].GetValue() != null)
                    {
                        // Front and rear are parsed with the current culture, unlike the bike
                        // fields above; a zero or negative count makes the dravivioGear constructor
                        // throw and aborts the whole bike.
                        dravivioGear gearNew = new dravivioGear(int.Parse(dict["front"].GetValue().ToString()), int.Parse(dict["rear"].GetValue().ToString()));
                        rtnVal.Gears.Add(gearNew);
                    }
                }
            }

			return rtnVal;
		}

		/// <summary>
		/// The bike as the API's "data" parameter, with the keys CreateBikeFromApiResult reads; a
		/// bike not yet on the server has no bikeid.
		/// </summary>
		public static string CreateApiJsonFromBike(dravivioBike bike)
		{
			JsonObjectCollection json = new JsonObjectCollection();
			if (!bike.CreatedLocaly)
				json.Add(new JsonNumericValue("bikeid", bike.Id));
			json.Add(new JsonStringValue("name", bike.Name));
			json.Add(new JsonNumericValue("weight", bike.Weight));
			json.Add(new JsonNumericValue("perimeter", bike.Perimeter));
			json.Add(new JsonBooleanValue("isdefault", bike.Default));
			JsonArrayCollection gears = new JsonArrayCollection("gears");
			foreach (dravivioGear g in bike.Gears)
				gears.Add(new JsonObjectCollection(new JsonObject[] { new JsonNumericValue("front", g.FrontCount), new JsonNumericValue("rear", g.RearCount) }));
			json.Add(gears);
			return json.ToString();
		}

		/// <summary>
		/// Creates the default bike. This method is activated when user does not have any bike.
		/// </summary>
		/// <returns>Return default bike</returns>
		public static dravivioBike CreateDefaultBike()
		{
			// Used only when the user has no bike, so it starts selected; its Id stays at the type
			// default. The gear list sees 53-12 twice, but dravivioGearList.Add skips an item it
			// already contains.
			dravivioBike newBike = new dravivioBike()
			{
				Name = "Default bike",
				Perimeter = dravivioBike.DEFAULT_PERIMETER,
				Weight = 10,
				Selected = true,
				Gears = { new dravivioGear( 53, 11), 
					new dravivioGear( 53, 12), 
					new dravivioGear( 53, 12), 
					new dravivioGear( 44, 14), 
					new dravivioGear( 44, 11), 
					new dravivioGear( 44, 18), 
					new dravivioGear( 44, 16), 
					new dravivioGear( 44, 23), 
					new dravivioGear( 39, 23), 
					new dravivioGear( 39, 21)}
			};
			return newBike;
		}
	}
}
