/*
 * Builds one release-note entry from a JSON object returned by the firmware service.
 * FirmwareService.GetChangeLog creates one for each element of the response's "changes" array and
 * passes in the firmware type it requested, because the entry's own JSON holds no firmware type.
 */
using System;
using System.Net.Json;
using alroVel.Api;

namespace alroVel.Device.BLE.BrinedexUpdateFW.FWService
{
    /// <summary>
    /// Change information between releases
    /// </summary>
    public class ChangeInfo
    {
        const string KEY_Version = "version";
        const string KEY_Date = "date";
        const string KEY_Level = "type";
        const string KEY_Description = "description";
        const string FMT_Date = "yyyy-MM-dd";
        const string KEY_Warning = "warning";

        public double Version { get; private set; }

        public DateTime ReleaseDate { get; private set; }

        public ChangeInfoLevel Level { get; private set; }

        public string Description { get; private set; }

        public string Warning { get; private set; }

        public FirmwareType FirmwareType { get; private set; }

        public ChangeInfo(JsonObjectCollection json, FirmwareType fType)
        {
            this.FirmwareType = fType;
            this.Version = json.GetDouble(KEY_Version, 0);
            // A missing "date" key, or a value not in exact yyyy-MM-dd form, makes the constructor
            // throw, so one bad entry aborts the whole change log.
            this.ReleaseDate = DateTime.ParseExact(json.GetString(KEY_Date, null), FMT_Date, System.Globalization.CultureInfo.InvariantCulture);
            // The level comes from the "type" key and is cast without a range check, so an unknown
            // number becomes an unnamed enum value.
            this.Level = (ChangeInfoLevel)json.GetInt(KEY_Level, 0);
            this.Description = json.GetString(KEY_Description, null);
            this.Warning = json.GetString(KEY_Warning, null);
        }
    }
}
