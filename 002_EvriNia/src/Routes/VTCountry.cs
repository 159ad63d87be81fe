/*
 * Defines three things: a country code wrapper that converts to and from string, a country made of
 * a code and a name, and a table of every country the system's cultures know, keyed by its
 * two-letter region code.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvriNia.Routes
{
    /// <summary>
    /// Two-letter country code as the route search sends it; Undefined (no code) means any country.
    /// </summary>
    public struct VTCountryCode
    {
        private readonly string _code;

        public VTCountryCode(string code)
        {
            _code = code;
        }

        public static readonly VTCountryCode Undefined = new VTCountryCode(null);

        public static implicit operator string(VTCountryCode code) => code._code;

        public static implicit operator VTCountryCode(string code) => new VTCountryCode(code);

        /// <summary>
        /// Undefined holds null, which prints as an empty string.
        /// </summary>
        public override string ToString() => _code ?? "";
    }

    public class VTCountry
    {
        public VTCountry(VTCountryCode code, string name)
        {
            Code = code;
            Name = name;
        }

        public VTCountryCode Code { get; private set; }

        public string Name { get; private set; }

        public static readonly VTCountry Undefined = new VTCountry(VTCountryCode.Undefined, "");

        public override string ToString() => Name;
    }

    /// <summary>
    /// The countries known to the system, by their two-letter code.
    /// </summary>
    public static class VTCountries
    {
        /// <summary>
        /// The table is built once, on first use. RegionInfo rejects some culture names, and those
        /// cultures are dropped. Many cultures share one region, such as en-US and es-US, so each
        /// code keeps the English name of the first culture.
        /// </summary>
        public static readonly Dictionary<string, VTCountry> All = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
            .Select(c => { try { return new RegionInfo(c.Name); } catch { return null; } })
            .Where(r => r != null && r.TwoLetterISORegionName.Length == 2)
            .GroupBy(r => r.TwoLetterISORegionName)
            .ToDictionary(g => g.Key, g => new VTCountry(g.Key, g.First().EnglishName));
    }
}
