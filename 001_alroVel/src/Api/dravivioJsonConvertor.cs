/*
 * Static helpers that read typed values out of System.Net.Json objects. Each GetX method looks up
 * a key through GetValue and returns the supplied default when the collection, the key's entry or
 * its value is null. Otherwise it converts the value with the matching ParseX method, which uses
 * the invariant culture so that number and date formats don't depend on the machine's locale.
 * ParseList maps an array through a caller's parse function, and ParseJson and ParseEncodedJson
 * turn text into a JsonObject.
 */
using alroVel.IO;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Json;


namespace alroVel.Api
{
    public static class dravivioJsonConvertor
    {
        public static Dictionary<string, object> JsonToDictionary(JsonObjectCollection json)
        {
            // If two children share a name, ToDictionary throws ArgumentException.
            return json.ToDictionary(key => key.Name, val => val.GetValue());
        }

        public static object GetValue(this JsonObjectCollection json, string key)
        {
            if (json == null)
                return null;
            JsonObject value = json[key];
            // A null child is treated the same as a missing key.
            if (value == null)
                return null;

            return value.GetValue();
        }

        public static string Format(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static string GetString(this JsonObjectCollection json, string key, string defVal = null)
        {
            object v = GetValue(json, key);
            if (v != null)
                return v.ToString();
            return defVal;
        }

		public static int ParseInt(object value)
		{
			// Convert.ToInt32 rounds a double to the nearest integer with halves to even, so 2.5
			// gives 2 and 3.5 gives 4. Numeric text such as "12" parses, and non-numeric text
			// throws FormatException.
			return Convert.ToInt32(value, CultureInfo.InvariantCulture);
		}

        public static int GetInt(this JsonObjectCollection json, string key, int defVal = 0)
        {
            object v = GetValue(json, key);
            // A value that is present but can't be converted throws; defVal is used only when the
            // value is null.
            if (v != null)
				return ParseInt(v);
            return defVal;
        }

		public static long ParseLong(object value)
		{
			return Convert.ToInt64(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Unlike GetInt, this is not an extension method, so it is called as a plain static
		/// method.
		/// </summary>
		public static long GetLong(JsonObjectCollection json, string key, long defVal = 0)
        {
            object v = GetValue(json, key);
            if (v != null)
				return ParseLong(v);
            return defVal;
        }

		public static float ParseFloat(object value)
		{
			return Convert.ToSingle(value, CultureInfo.InvariantCulture);
		}

		public static float GetFloat(this JsonObjectCollection json, string key, float defVal = 0)
        {
            object v = GetValue(json, key);
            if (v != null)
				return ParseFloat(v);
            return defVal;
        }

		public static double ParseDouble(object value)
		{
			return Convert.ToDouble(value, CultureInfo.InvariantCulture);
		}

		public static double GetDouble(this JsonObjectCollection json, string key, double defVal = 0)
        {
            object v = GetValue(json, key);
            if (v != null)
				return ParseDouble(v);
            return defVal;
        }

		public static Boolean ParseBool(object value)
		{
			// No culture is passed. Strings must read "True" or "False" in any letter case, and
			// numbers convert as nonzero meaning true.
			return Convert.ToBoolean(value);
		}

        /// <summary>
        /// Returns defVal, which is null by default, when the key is absent, so callers can tell a
        /// missing flag from false.
        /// </summary>
        public static Boolean? GetBoolOrNull(JsonObjectCollection json, string key, Boolean? defVal = null)
        {
            object v = GetValue(json, key);
            if (v != null)
                return ParseBool(v);
            return defVal;
        }

        public static Boolean GetBool(JsonObjectCollection json, string key, Boolean defVal = false)
        {
            object v = GetValue(json, key);
            if (v != null)
                return ParseBool(v);
            return defVal;
        }

        private static JsonObject GetJsonDateTime(JsonObject jsonVal)
        {
            // A date may arrive either as a plain value or wrapped in an object whose "date"
            // member holds it; this unwraps one level.
            var jsonCollection = jsonVal as JsonObjectCollection;
            if (jsonCollection != null)
                jsonVal = jsonCollection["date"];

            return jsonVal;
        }


        public static DateTime GetDateTime(this JsonObjectCollection json, string key, DateTime defVal = default(DateTime))
        {
            // The null-conditional index turns a null collection into defVal instead of an
            // exception.
            var jsonDt = GetJsonDateTime(json?[key]);
            if (jsonDt?.GetValue() == null)
                return defVal;

            return ParseDateTime(jsonDt.GetValue());
        }

        public static DateTime ParseDateTime(object value)
        {
            return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        }

        public static dravivioIdLastupdate ParseIdLastupdate(JsonObjectCollection json)
        {
            // Int64.MinValue is the sentinel that GetLong returns below when "lastupdate" is
            // absent.
            long lastu = Int64.MinValue;
			int id = GetInt(json, "id", -1);
			// Negative ids, including the -1 default for a missing key, are rejected; 0 is
			// accepted.
			if (id < 0)
                throw new InvalidOperationException("no id");

			lastu = GetLong(json, "lastupdate", Int64.MinValue);
			if (lastu == Int64.MinValue)
                throw new InvalidOperationException("no lastupdate");

            return new dravivioIdLastupdate(id, lastu);
        }

        public static dravivioIdLastupdate ParseBikeIdLastupdate(JsonObjectCollection json)
        {
            long lastu = Int64.MinValue;
			// Same steps as ParseIdLastupdate, but the id is read from "bikeid".
			int bikeid = GetInt(json, "bikeid", -1);
			if (bikeid < 0)
                throw new InvalidOperationException("no id");

			lastu = GetLong(json, "lastupdate", Int64.MinValue);
			if (lastu == Int64.MinValue)
                throw new InvalidOperationException("no lastupdate");

            return new dravivioIdLastupdate(bikeid, lastu);
        }

        public static List<T> ParseList<J, T>(JsonArrayCollection jsonArray, Func<J, T> parseFunc) where J : JsonObject
        {
            // A null array is treated as empty and yields an empty list, never null.
            int n = jsonArray == null ? 0 : jsonArray.Count;
            List<T> list = new List<T>(n);
            if (n <= 0)
                return list;
            foreach (var jsonChild in jsonArray)
            {
                // This is a direct cast, so a child that is not a J throws InvalidCastException.
                J jsonChildOfExpectedType = (J)jsonChild;
                var item = parseFunc(jsonChildOfExpectedType);
                // Items that the parse function returns as null are dropped, so the list can be
                // shorter than the array.
                if (item != null)
                    list.Add(item);
            }

            return list;
        }

        public static List<T> ParseList<T>(JsonArrayCollection jsonArray, Func<JsonObjectCollection, T> parseFunc)
        {
            return ParseList<JsonObjectCollection, T>(jsonArray, parseFunc);
        }
        public static JsonObject ParseJson(String text)
        {
            if (text == null)
                return null;
            return new JsonTextParser().Parse(text);
        }

        public static JsonObject ParseEncodedJson(string text)
        {
            if (text == null)
                return null;
            // A non-null text is decoded by dravivioEncoder.FromBase64CompressedString before
            // parsing; a null input returns null without decoding.
            return ParseJson(dravivioEncoder.FromBase64CompressedString(text));
        }
    }
}
