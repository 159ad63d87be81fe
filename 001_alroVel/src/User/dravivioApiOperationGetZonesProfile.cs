/*
 * Loads one kind of training-zone settings for the logged user from "/user/zone". The zone type
 * chosen at construction does two jobs. It sets the "zonetypeid" query value, and it is passed to
 * the factory that builds the settings from the JSON array in the response. ZoneType exposes that
 * choice to callers.
 */
using alroVel.Api;
using System.Net.Json;

namespace alroVel.User
{
    public class dravivioApiOperationGetZonesProfile : dravivioApiOperation<dravivioUserZonesSettings>
    {
        private dravivioUserZonesSettings.dravivioUserZonesSettingsType zoneType;

        public dravivioApiOperationGetZonesProfile(dravivioUser loggedUser, dravivioUserZonesSettings.dravivioUserZonesSettingsType zoneType)
            : base(loggedUser)
        {
            this.zoneType = zoneType;
        }

        public dravivioUserZonesSettings.dravivioUserZonesSettingsType ZoneType
        { get { return zoneType; } }

        protected override void SetUpParameters()
        {
            // HeartRate sends "heart" and Power sends "watt". Any other type sends no zonetypeid
            // parameter at all, and the server's default is used.
            switch(this.zoneType) {
                case dravivioUserZonesSettings.dravivioUserZonesSettingsType.HeartRate:
                    this.parameters.Add(new QueryParameter("zonetypeid", "heart"));
                    break;
                case dravivioUserZonesSettings.dravivioUserZonesSettingsType.Power:
                    this.parameters.Add(new QueryParameter("zonetypeid", "watt"));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The response is parsed as a JSON array rather than an object. The same zone type used in
        /// the request tells the factory what the array holds.
        /// </summary>
        protected override dravivioUserZonesSettings ParseResultArray(JsonArrayCollection jsonArray)
        {
            return dravivioUserFactory.CreateZonesSettingsFromApiResult(jsonArray, this.zoneType);
        }


        protected override string MethodUri
        {
            get { return "/user/zone"; }
        }
    }
}
